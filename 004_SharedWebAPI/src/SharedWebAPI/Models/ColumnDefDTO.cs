namespace SharedWebAPI.Models {
    /// <summary>
    /// A grid column as the web client gets it.
    /// </summary>
    public class ColumnDefDTO {
        public string ColumnName { get; set; }
        public string Title { get; set; }

        public static ColumnDefDTO FromColumnDef(ColumnDefinition column) {
            return new ColumnDefDTO { ColumnName = column.ColumnName, Title = column.Title };
        }
    }
}
