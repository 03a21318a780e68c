// Stands in for vHappy, the server that drives the robot in the V-REP simulator: it listens on
// 127.0.0.1 at the port given (35000 without one), prints each command it receives on a line of
// its own, and exits after bye or when the connection closes. It answers nothing and simulates nothing.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

int port = args.Length >= 1 ? int.Parse(args[0]) : 35000;
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("vHappy stand-in listening on 127.0.0.1:" + port);
using Socket client = listener.AcceptSocket();
byte[] bytes = new byte[1024 * 8];
string pending = "";
int iRx;
while ((iRx = client.Receive(bytes)) > 0)
{
  // the commands come as bare words, several to a read at times, a word split across two at worst
  pending += Encoding.ASCII.GetString(bytes, 0, iRx);
  int end = 0;
  foreach (Match command in Regex.Matches(pending, "moveLeft|moveFront|moveRight|moveReverse|stop|bye"))
  {
    Console.WriteLine(command.Value);
    if (command.Value == "bye")
      return;
    end = command.Index + command.Length;
  }
  pending = pending.Substring(end);
}
