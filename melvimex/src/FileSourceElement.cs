using System;
using System.Collections.Generic;

namespace melvimex
{
    /// <summary>
    /// A source read from a file by a decoder plugin. Engine.CreateFileSourceElement picks the
    /// decoder by the extensions of CreateExtList and the priorities, and then sets fileUri.
    /// </summary>
    public abstract class FileSourceElement : SourceElement
    {
        protected string privateFileUri;
        private string privateProxyFileUri;

        public FileSourceElement()
            : base()
        {
        }

        public virtual string fileUri
        {
            get
            {
                return this.privateFileUri;
            }

            set
            {
                this.privateFileUri = value;
            }
        }

        /// <summary>
        /// A lighter copy of the file to decode instead, or null.
        /// </summary>
        public string proxyFileUri
        {
            get
            {
                return this.privateProxyFileUri;
            }

            set
            {
                this.privateProxyFileUri = value;
            }
        }

        /// <summary>
        /// Extensions this decoder reads, lower case and without the dot.
        /// </summary>
        public abstract List<string> CreateExtList();

        /// <summary>
        /// Order among decoders of the same extension, the highest first; integratedCodecPriority
        /// is used instead while the integrated codecs are on.
        /// </summary>
        public virtual int defaultPriority
        {
            get
            {
                return 0;
            }
        }

        public virtual int integratedCodecPriority
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the media information of the file. Decoders that read it while their resources
        /// load have nothing to do here.
        /// </summary>
        public virtual void initMediaInfo(bool force_init)
        {
        }

        public abstract ValueType getMediaInfo();

        /// <summary>
        /// Takes over media information read by another instance (see deepCopy). Decoders that
        /// keep none read it again.
        /// </summary>
        public virtual void setMediaInfo(ValueType info)
        {
        }

        public abstract void resetMediaInfo();

        /// <summary>
        /// The copy is built by the factory that built this decoder, so it shares the plugin
        /// resource. It gets the file, the media information, the timing, copies of the parameters,
        /// the layer transform and the effects; its instance resources are built again.
        /// </summary>
        public override object deepCopy()
        {
            FileSourceElement copy = (FileSourceElement)this.Factory.CreateInstance();
            copy.fileUri = this.fileUri;
            copy.proxyFileUri = this.proxyFileUri;
            copy.setMediaInfo(this.getMediaInfo());
            copy.Width = this.Width;
            copy.Height = this.Height;
            copy.hasAudio = this.hasAudio;
            copy.hasVisual = this.hasVisual;
            copy.srcSpeed = this.srcSpeed;
            copy.privateStartTime = this.privateStartTime;
            copy.privateInPoint = this.privateInPoint;
            copy.privateOutPoint = this.privateOutPoint;
            copy.privateFrameRate = this.privateFrameRate;
            copy.privateOneFrameTime = this.privateOneFrameTime;
            copy.privateFrameCount = this.privateFrameCount;
            copy.privateDuration = this.privateDuration;
            copy.ParamList = this.paramDeepCopy();
            copy.transform = (TransformParam)this.transform.deepCopy();
            copy.isInitLayerTransform = this.isInitLayerTransform;
            foreach (EffectElement effect in this.PrivateEffectList)
            {
                // Effects that cannot be copied (deepCopy gives null) are left out.
                EffectElement effect_copy = (EffectElement)effect.deepCopy();
                if (effect_copy != null)
                    copy.AddEffect(effect_copy);
            }
            return copy;
        }

        /// <summary>
        /// Writes the decoder (CharCode), the file and the in and out points, then the parameters,
        /// the optional data, the layer transform, the effects and the sub elements.
        /// </summary>
        public override void save(ProjectWriter writer)
        {
            writer.beginNode("FileSource");
            writer.writeAttribute("CharCode", this.Info.CharCode);
            writer.writeAttribute("FileUri", this.fileUri);
            writer.writeAttribute("SrcSpeed", this.srcSpeed.ToString());
            writer.writeAttribute("InPoint", this.InPoint.ToString());
            writer.writeAttribute("OutPoint", this.OutPoint.ToString());
            this.writeParamList(writer);
            this.writeOptionalData(writer);
            this.writeTransformParam(writer);
            this.writeEffectList(writer);
            this.writeSubElementList(writer);
            writer.endNode();
        }
    }
}
