using System;
using Obnevio.Project;
using BPIClientLib;
using LFSO110Lib;
using Convert = System.Convert;

namespace Obnevio.BatchProcessor.ComponentModel.LFSO92
{
    /// <summary>
    /// Represents a redaction annotation in the annotation hierarchy.
    /// </summary>
    public class RedactionAnnotation : LinkedAnnotation
    {
        /// <summary>
        /// Starts true for every new redaction.
        /// </summary>
        public bool IsSeeThru = true;
    }
}
