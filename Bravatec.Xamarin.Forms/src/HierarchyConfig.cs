namespace Bravatec.Xamarin.Forms
{
    public class HierarchyConfig
    {
        public int HierarchyConfigId; // HierarchyConfigId (Primary key)
        public int MultiId; // MultiId
        public int PositionId; // PositionId
        /// <summary>
        /// ParentPositionId is a plain int, so a missing parent reads as 0, not null.
        /// </summary>
        public int ParentPositionId; // ParentPositionId
        public int? SiteId; // SiteId
        public int? SitePositionId; // SitePositionId
        public int? DivisionId; // DivisionId
    }
}
