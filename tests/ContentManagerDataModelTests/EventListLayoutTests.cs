/*
 * Checks that copying a FreeFormEventListLayout by Assign and by Clone keeps the Or operator of
 * its BinaryOperation filter, and that the cloned filter equals the source's.
 */
using ContentManager.DataModel;
using Xunit;

namespace RENRORIX.Tests.ContentManagerDataModelTests
{
    public class EventListLayoutTests
    {
        [Fact]
        public void CopiedFilterKeepsItsOperators()
        {
            var layout = new FreeFormEventListLayout();
            layout.Filter = new BinaryOperation
            {
                Operator = BinaryOperator.Or,
                Left = new EventListFilterRule { FieldName = "Room" },
                Right = new EventListFilterRule { FieldName = "Floor" }
            };

            var assigned = new FreeFormEventListLayout();
            assigned.Assign(layout);
            var cloned = (FreeFormEventListLayout)layout.Clone();

            Assert.Equal(BinaryOperator.Or, Assert.IsType<BinaryOperation>(assigned.Filter).Operator);
            Assert.Equal(BinaryOperator.Or, Assert.IsType<BinaryOperation>(cloned.Filter).Operator);
            // Assert.Equal compares with Equals, so this holds either when the clone shares the
            // source's filter or when the filter type compares by value.
            Assert.Equal(layout.Filter, cloned.Filter);
        }
    }
}
