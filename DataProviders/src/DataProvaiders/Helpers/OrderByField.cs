using DataProviders.Enums;

namespace DataProvaiders.Helpers
{
    /// <summary>
    /// Its ToString output is inserted directly into an ORDER BY clause.
    /// </summary>
    public class OrderByField
    {
        public string FieldName { get; set; }
        public SortingOrder SortingDiretcion { get; set; }

        public OrderByField(string fieldName, SortingOrder sortingDirection)
        {
            FieldName = fieldName;
            SortingDiretcion = sortingDirection;
        }

        public override string ToString()
        {
            // Both parts go into SQL; the direction is written as ASC or DESC.
            return string.Format("{0} {1}", FieldName, SortingDiretcion == SortingOrder.Desc ? "DESC" : "ASC");
        }
    }
}
