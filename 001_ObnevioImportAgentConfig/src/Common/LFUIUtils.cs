using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Library.Common
{
    /// <summary>
    /// UI helpers for repository data. UIFieldType names the field type numbers kept in
    /// LFFieldModel.Type, which hold (int)FieldType.
    /// </summary>
    public static class LFUIUtils
    {
        /// <summary>
        /// Field type numbers as the UI compares them.
        /// </summary>
        public static class UIFieldType
        {
            public const int DateTime = (int)FieldType.DateTime;
            public const int Date = (int)FieldType.Date;
            public const int Time = (int)FieldType.Time;
            public const int SelectableString = (int)FieldType.List;
        }
    }
}
