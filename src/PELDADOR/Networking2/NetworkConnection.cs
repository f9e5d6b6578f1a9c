/*
 * Holds one delegate that incoming buffers are handed to.
 */
using System;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

namespace PELDADOR.Networking2
{
    public class NetworkConnection
    {
        public Action<ByteBuffer> Receive { get; set; }
    }
}
