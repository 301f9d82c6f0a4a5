/*
 * Marks a join as an outer join, printing its field mappings and limiting equality to other
 * OuterJoin instances accepted by EqualsJoin.
 */
namespace ContentManager.DataModel
{
    public class OuterJoin : Join
    {
        public OuterJoin()
        {
        }

        public OuterJoin(Join join)
        {
            // Assign copies the field values first, then AssignIds brings over the source's ids as
            // well.
            Assign(join);
            AssignIds(join);
        }


        public override string ToString()
        {
            return "Outer join: " + string.Join(" ; ", FieldMappings);
        }

        public override bool Equals(object obj)
        {
            var eq = false;
            var j = obj as OuterJoin;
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
