/*
 * Orders plugin factories by descending priority, so a list sorted with this comparer puts the
 * highest-priority factory first. The flag given to the constructor picks which priority field is
 * compared for every pair. A null on either side compares as equal.
 */
using System.Collections.Generic;

namespace melvimex
{
    public class FileSourcePluginFactoryComparer : IComparer<FileSourcePluginFactory>
    {
        /// <summary>
        /// Fixed at construction, so switching between the integrated-codec ordering and the normal
        /// ordering needs a new comparer.
        /// </summary>
        private bool use_integrated_codec;
        public FileSourcePluginFactoryComparer(bool use_integrated_codec)
        {
            this.use_integrated_codec = use_integrated_codec;
        }

        public int Compare(FileSourcePluginFactory x, FileSourcePluginFactory y)
        {
            if (x != null && y != null)
            {
                if (use_integrated_codec)
                {
                    if (x.integratedCodecPriority == y.integratedCodecPriority)
                    {
                        return 0;
                    }
                    else
                    {
                        int sgn = 1;
                        // This is reached only when the priorities differ, so it acts as a
                        // greater-than test: with x at 5 and y at 3 the result is -1, and x sorts
                        // ahead of y.
                        if (x.integratedCodecPriority >= y.integratedCodecPriority)
                        {
                            sgn = -sgn;
                        }
                        return sgn;
                    }
                }
                else
                {
                    if (x.priority == y.priority)
                    {
                        return 0;
                    }
                    else
                    {
                        int sgn = 1;
                        if (x.priority >= y.priority)
                        {
                            sgn = -sgn;
                        }
                        return sgn;
                    }
                }
            }
            return 0;
        }
    }
}
