/*
 * Checks that two Subscription objects with the same ChannelUniqueId are equal and hash alike. A
 * HashSet then keeps one of them, and a Dictionary keyed by one finds the other.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using Xunit;

namespace RENRORIX.Tests.ContentManagerDataModelTests
{
    public class SubscriptionTests
    {
        [Fact]
        public void SubscriptionsToOneChannelAreOneKey()
        {
            var channel = Guid.NewGuid();
            var first = new Subscription { ChannelUniqueId = channel };
            var second = new Subscription { ChannelUniqueId = channel };

            Assert.Equal(first, second);
            Assert.Single(new HashSet<Subscription> { first, second });
            Assert.True(new Dictionary<Subscription, int> { { first, 1 } }.ContainsKey(second));
        }
    }
}
