/*
 * Five connection phases, with InitializingApplication last at value 4.
 */
using ExitGames.Client.Photon;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
