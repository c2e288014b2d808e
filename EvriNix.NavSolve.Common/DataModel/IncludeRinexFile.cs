/*
 * One RINEX include flag, serialized as XML attributes: a file type and whether to include it.
 */
using System;
using System.Xml.Serialization;
using EvriNix.NavSolve.Common.Enums;

namespace EvriNix.NavSolve.Common.DataModel
{
    public class IncludeRinexFile
    {
        /// <summary>
        /// Defaults to empty, so DictIncludeRinexFiles skips elements without it.
        /// </summary>
        [XmlAttribute]
        public String Type { get; set; } = String.Empty;

        [XmlAttribute]
        public Boolean Include { get; set; }

        public IncludeRinexFile() { }

        internal IncludeRinexFile(String type, Boolean include)
        {
            this.Type = type;
            this.Include = include;
        }

    }
}
