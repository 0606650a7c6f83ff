/*
 * Pairs a template list element, built from a name and a group, with a colour. The text template
 * code uses it to carry each template's group and default colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melvimex
{
    public class XamlListParam
    {
        ParamTemplateListElement ple;
        Color color;

        /// <summary>
        /// Each instance creates its own list element, so no two of these objects share one.
        /// </summary>
        public XamlListParam(string name, string group, Color color)
        {
            ParamTemplateListElement ple = new ParamTemplateListElement();
            ple.itemName = name;
            ple.itemGroup = group;
            this.ple = ple;
            this.color = color;
        }

        public ParamTemplateListElement templateListElement
        {
            get { return ple; }
        }
        public Color itemColor
        {
            get { return color; }
        }
    }
}
