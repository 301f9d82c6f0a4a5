/*
 * Marks a join as a lookup join that prints its field mappings joined by " ; ". It counts as equal
 * only to another LookupJoin that EqualsJoin accepts.
 */
namespace ContentManager.DataModel
{
    public class LookupJoin : Join
    {
        public override string ToString()
        {
            return "Lookup join: " + string.Join(" ; ", FieldMappings);
        }

        public override bool Equals(object obj)
        {
            var eq = false;
            var j = obj as LookupJoin;
            if (j != null)
            {
                eq = EqualsJoin(j);
            }

            return eq;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
