namespace RENRORIX.Contracts
{
    /// <summary>
    /// The random number generator registered as a service.
    /// </summary>
    public interface IRNG
    {
    }
}
