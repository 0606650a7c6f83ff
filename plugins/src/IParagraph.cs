/*
 * Defines two contracts: IDesc compares itself with another description to decide whether texture,
 * vertex or layout must be rebuilt, and IParagraph is prepared from such a description through
 * Setup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace melvimex
{
    public interface IDesc
    {
        /// <summary>
        /// IDescが、IDescをもとにして作られたResourceをいつ再作成するかを判断するために利用されます。
        /// </summary>
        bool IsNeedToResetTexture(IDesc d_);

        /// <summary>
        /// IDescが、IDescをもとにして作られたResourceをいつ再作成するかを判断するために利用されます。
        /// </summary>
        bool IsNeedToResetVertex(IDesc d_);

        /// <summary>
        /// IDescが、IDescをもとにしてIParagraphを再計算するかを判断するために利用されます。
        /// </summary>
        bool IsNeedToResetLayout(IDesc d_);
    }


    public interface IParagraph
    {
       void Setup(IDesc desc_);
    }
}
