/*
 * Declares a deployment company type that adds no members to Company.
 */
namespace ContentManager.DataModel
{
    public class DeploymentCompany : Company
    {
    }
}
