/*
 * Converts between a comma-separated string of subscription names and a list of them. The two
 * methods are independent, and a round trip is not exact because each direction treats empty
 * entries differently.
 */
using System.Collections.Generic;

namespace PushNotificationPluginAndroid
{
    public static class SubscriptionsHelper
    {
        public static List<string> GetSubscriptionsFromString(string val)
        {
            List<string> subscriptionsList = new List<string>();
            string tempVal = val;

            if(!string.IsNullOrEmpty(tempVal))
            {
                int index = -1;
                string currentVal = string.Empty;

                // Each pass cuts off one comma-delimited piece and trims it, keeping empty pieces:
                // "a,,b" gives "a", "", "b".
                while(tempVal.Contains(","))
                {
                    index = tempVal.IndexOf(',');
                    currentVal = tempVal.Substring(0, index);
                    subscriptionsList.Add(currentVal.Trim());
                    tempVal = tempVal.Remove(0, index + 1);
                }

                // The tail after the last comma is added only if it is non-empty before trimming.
                // So "a,b," gives two items, but "a, " gives "a" and "".
                if (!string.IsNullOrEmpty(tempVal))
                {
                    subscriptionsList.Add(tempVal.Trim());
                }
            }

            return subscriptionsList;
        }

        public static string GetSubscriptionStringFromList(List<string> val)
        {
            string result = string.Empty;

            if(val != null && val.Count > 0)
            {
                foreach (string currentVal in val)
                {
                    result += currentVal + ",";
                }

                // TrimEnd strips every trailing comma, so trailing empty items vanish: ["a", ""]
                // builds "a,," and returns "a".
                if(!string.IsNullOrEmpty(result))
                {
                    result = result.TrimEnd(',');
                }
            }

            return result;
        }
    }
}
