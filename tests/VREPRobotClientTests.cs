/*
 * Each test listens on a loopback port, runs client code against it and checks the bytes that
 * arrive. The first runs the whole program and requires 100 moves, then bye, and a printed rule
 * list. The second drives ClientSocket directly through one send, one receive and two disconnects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

public class VREPRobotClientTests
{
  // what the peer of one connection reads until the connection closes
  private static Task<string> ReadAll(TcpListener listener)
  {
    return Task.Run(() =>
    {
      using Socket peer = listener.AcceptSocket();
      using NetworkStream stream = new NetworkStream(peer);
      using StreamReader reader = new StreamReader(stream, Encoding.ASCII);
      return reader.ReadToEnd();
    });
  }

  [Fact]
  public async Task ProgramDrivesTheRobotLearnsAndSaysBye()
  {
    // Port 0 has the system pick a free port, which is read back from LocalEndpoint.
    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    // The reading runs on its own task, since Main is synchronous and returns only after sending
    // everything.
    Task<string> received = ReadAll(listener);
    StringWriter output = new StringWriter();
    Console.SetOut(output);

    int result = VREPRobotClient.Main(new[] { "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString() });

    Assert.Equal(0, result);
    string sent = await received.WaitAsync(TimeSpan.FromSeconds(10));
    string[] commands = Regex.Matches(sent, "moveLeft|moveFront|moveRight|moveReverse|stop|bye").Select(m => m.Value).ToArray();
    // This holds only if the stream has nothing between the command words, not even separators.
    Assert.Equal(sent, string.Concat(commands));
    Assert.Equal(101, commands.Length);
    Assert.DoesNotContain("bye", commands.Take(100));
    Assert.Equal("bye", commands[100]);
    // each of the five perceptions is drawn about 20 times; below 8 is unlikely (about 0.1%)
    Assert.All(new[] { "moveLeft", "moveFront", "moveRight", "moveReverse", "stop" }, c => Assert.True(commands.Count(x => x == c) >= 8, c));
    // Five rule lines are expected, one per Input pair, before the agent is killed.
    Assert.Matches(@"had learned the following rules:\r?\n(.*then (Left|Front|Stop|Reverse|Right) .*\r?\n){5}Killing the agent", output.ToString());
    Assert.EndsWith("Exiting...", output.ToString());
  }

  [Fact]
  public void ClientSocketConnectsSendsReceivesAndDisconnects()
  {
    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    ClientSocket client = new ClientSocket();
    client.connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
    using Socket peer = listener.AcceptSocket();
    // A hung receive then fails after ten seconds instead of blocking the test.
    peer.ReceiveTimeout = 10000;
    byte[] bytes = new byte[16];

    client.send("hello");
    Assert.Equal("hello", Encoding.ASCII.GetString(bytes, 0, peer.Receive(bytes)));
    peer.Send(Encoding.ASCII.GetBytes("world"));
    Assert.Equal("world", client.receive());
    client.disconnect();
    // A zero-byte receive shows the connection was closed; the second disconnect must not throw.
    Assert.Equal(0, peer.Receive(bytes));
    client.disconnect();
  }
}
