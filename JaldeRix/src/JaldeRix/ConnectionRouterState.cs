/*
 * Three states for a connection router: no devices, network, or OK.
 */
namespace JaldeRix
{
    public enum ConnectionRouterState
    {
        NO_DEVICES,
        NETWORK,
        OK
    }
}
