/*
 * Releases the graph's per-instance render resources and holds the simple-graph media flag; save
 * only forwards to its two-argument overload with true. OnClearInstanceResource first resets
 * InstanceResourceState to None, which makes Draw skip the graph and makes the next
 * ControlInstanceResource rebuild everything. It then disposes the cycle and drawing targets, the
 * vertex buffers and the textures.
 */
using System;


namespace melvimex
{
    ///<summary>
    ///</summary>
    public sealed partial class Graph : MixElement
    {
        /// <summary>
        /// ヘッダ記録
        /// </summary>
        public override sealed void save(ProjectWriter writer)
		{
			save(writer, true);
		}

		/// <summary>
		/// 元ソースの初期化を行うかどうか
		/// </summary>
		public bool isInitMedia;

        /// <summary>
        /// Each field is nulled right after Dispose, so a repeated call, such as the one Stop makes
        /// through ClearInstanceResource, finds nothing left to release.
        /// </summary>
        public override sealed void OnClearInstanceResource()
		{
			InstanceResourceState = ResourceState.None;

            if (null != _CycleTarget)
			{
				_CycleTarget.Dispose();
				_CycleTarget = null;
			}
            if (null != _DrawingTarget) {
                // _DrawingTarget is typed as IRenderTarget, so it is disposed only when the object
                // also implements IDisposable; the reference is dropped either way.
                if (null != _DrawingTarget as IDisposable) {
                    ((IDisposable) _DrawingTarget).Dispose();
                }
                _DrawingTarget = null;
            }
            if (null != _VertexBuffer)
            {
                _VertexBuffer.Dispose();
                _VertexBuffer = null;
            }
            if (null != _BackgroundVertex)
            {
                _BackgroundVertex.Dispose();
                _BackgroundVertex = null;
            }
            if (null != _SolidVertexBuffer)
            {
                _SolidVertexBuffer.Dispose();
                _SolidVertexBuffer = null;
            }
            if (null != _YadifVertexBuffer)
            {
                _YadifVertexBuffer.Dispose();
                _YadifVertexBuffer = null;
            }
            if (null != _CosVertexBuffer)
            {
                _CosVertexBuffer.Dispose();
                _CosVertexBuffer = null;
            }

			if(null != _DynamicBlackTexture)
			{
				_DynamicBlackTexture.Dispose();
				_DynamicBlackTexture = null;
			}
			if(null != _DeinterlaceMaskTexture)
			{
				_DeinterlaceMaskTexture.Dispose();
				_DeinterlaceMaskTexture = null;
			}
		}

	}
}
