/*
 * Declares writing a group node tree to a TextWriter and reading one back from a TextReader
 * against a MetaGroupNode. MetaFlags and an include-meta switch set the options.
 */
using System;
using System.IO;

namespace VelriRen.Data
{
    public interface IDataSerializer
    {
        void SetMetaOptions(MetaFlags flags);

        void SetIncludeMeta(bool include);

        void Serialize(IGroupNode node, TextWriter tw);

        ParseResult DeSerialize(TextReader tr, MetaGroupNode meta);
    }

    [Flags]
    public enum MetaFlags
    {
        IncludeRef = 0b0000_0001,
        MissingCreate = 0b0000_0010,
        MissingError = 0b0000_0100,
        UnknownAllowedSkip = 0b0000_1000,
        UnknownErrorSkip = 0b0001_0000,
        InvalidException = 0b0010_0000,
        // Keep only the nodes the meta names; a group array flag the serializers here ignore
        SELECTED_ONLY = UnknownAllowedSkip | UnknownErrorSkip,
        /// <summary>
        /// Value 0x80, above CreateMeta's 0x40; each single-bit member holds its own bit.
        /// </summary>
        GROUPARRAY_EXCEPTION = 0b1000_0000,
        CreateMeta = 0b0100_0000
    }
}
