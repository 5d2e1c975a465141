/*
 * Serializable metadata with a name and a note, attachable only to shared string table entries.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;

namespace Metadata
{
    [Serializable]
    [MetadataAttribute(AllowedTypes = MetadataType.SharedStringTableEntry)]
    [DisplayName("Tag")]
    public class Tag : IMetadata
    {
        public string name;
        public string note;
    }
}
