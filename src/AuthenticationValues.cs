/*
 * Declares the authentication mode options, the byte keys for encryption data parameters, and two
 * encryption modes with fixed numeric values.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public enum AuthModeOption { Auth, AuthOnce, AuthOnceWss }

public static class EncryptionDataParameters
{
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

public enum EncryptionMode
{
    PayloadEncryption = 0,
    DatagramEncryption = 10
}
