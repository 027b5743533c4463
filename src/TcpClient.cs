/*
 * Thin wrapper over a blocking IPv4 TCP socket for one address and port. Sending and receiving use
 * separate locks, so one thread can send while another waits in Read, but two readers or two
 * writers never interleave. Connect replaces the socket on each call, so the public socket field
 * refers to a new object afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class TcpClient {
    public Socket socket;
    private System.Object sendlock;
    private System.Object recvlock;
    private IPAddress iPAddress;
    private int port;

    public TcpClient(string ip, int port) {
        sendlock = new System.Object();
        recvlock = new System.Object();
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        iPAddress = IPAddress.Parse(ip);
        this.port = port;
    }

    public bool Connect() {
        try {
            // A closed Socket cannot be reconnected, so each attempt starts from a new one; the
            // first call also closes the unconnected socket made in the constructor.
            socket.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(iPAddress, port);
        }
        catch {
            Debug.Log("连接失败");
            return false;
        }
        // Set only after a successful connect: 3.5 s becomes 3500 ms, after which a waiting
        // Receive throws and Read gives up.
        socket.ReceiveTimeout = (int)(Const.recvTimeout * 1000);
        return true;
    }

    public bool Write(byte[] buffer, int size) {
        lock (sendlock) {
            try {
                socket.Send(buffer, size, SocketFlags.None);
            }
            catch (SocketException) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Fills exactly size bytes starting at offset, looping over partial receives. It returns 1
    /// when all bytes arrived, 0 when the peer closed the connection, and -1 when a timeout, socket
    /// error or disposed socket ended it early; the bytes already read then stay in the buffer
    /// without their count being reported. E.g. size 100 arriving as 60 then 40 returns 1.
    /// </summary>
    public int Read(byte[] buffer, int offset, int size) {
        int received;
        lock (recvlock) {
            int alreadyRecv = 0;
            while (alreadyRecv < size) {
                try {
                    received = socket.Receive(buffer, offset + alreadyRecv, size - alreadyRecv, SocketFlags.None);
                    if (received == 0) {
                        Debug.Log("连接已断开");
                        return 0;
                    }
                    else {
                        alreadyRecv += received;
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
                    break;
                }
                MonoBehaviour.print("total len: " + size.ToString() + " already recv len: " + alreadyRecv.ToString());
            }
            if (alreadyRecv == size) {
                MonoBehaviour.print(" already recv len: " + alreadyRecv.ToString() + " recv complete !");
                return 1;
            }
            else {
                return -1;
            }
        }
    }
}
