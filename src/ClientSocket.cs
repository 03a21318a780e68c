/*
 * Wraps one TCP client socket that connects to an IPv4 address and port, sends strings as ASCII
 * bytes, reads replies and closes. Call connect first, since send and receive use the socket it
 * creates.
 */
using System.Net.Sockets;
using System.Net;
using System.Text;

public class ClientSocket
{
  private bool bIsConnected;
  private Socket socket;
  
  public ClientSocket()
  {
    socket = null;
    bIsConnected = false;
  }
  /// <summary>
  /// The finalizer calls disconnect, which closes any socket still open when the object is
  /// collected.
  /// </summary>
  ~ClientSocket()
  {
    disconnect();
  }
  
  public void connect(string strIpAddress, int iPort)
  {
    socket=new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    IPAddress hostadd = IPAddress.Parse(strIpAddress);
    IPEndPoint EPhost = new IPEndPoint(hostadd, iPort);
    socket.Connect(EPhost);
    bIsConnected=true;
  }

  public void disconnect()
  {
    // Shutdown runs only after a connect succeeded. Close runs whenever a socket exists, and then
    // the field is cleared, so a second call does nothing.
    if(bIsConnected)
    {
      socket.Shutdown(SocketShutdown.Both);
      bIsConnected=false;
    }
    if(socket!=null)
    {
      socket.Close();
      socket=null;
    }
  }

  public void send(string strMessage)
  {
    socket.Send(Encoding.ASCII.GetBytes(strMessage));
  }

  /// <summary>
  /// Returns what one Receive call delivered, at most 8192 bytes. A longer message can arrive split
  /// over several calls.
  /// </summary>
  public string receive()
  {
    byte[] bytes = new byte[1024 * 8];
    int iRx = socket.Receive(bytes);
    return Encoding.ASCII.GetString(bytes, 0, iRx);
  }
}
