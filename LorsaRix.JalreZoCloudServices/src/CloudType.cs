/*
 * Names the two cloud providers ServiceBuilder can build services for.
 */
namespace LorsaRix.JalreZoCloudServices
{
    public enum CloudType
    {
        Microsoft,
        Google
    }
}
