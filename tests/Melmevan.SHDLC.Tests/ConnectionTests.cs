/*
 * Checks the connection object against devices that answer at addresses 0 and 3, with no device at
 * 9. Each test starts from the base class's Connection, already open on Port at 115200 baud with
 * echo on, and may close, reopen, lock or scan it. Faults come back as ShdlcException, whose
 * Message is the driver text for its ErrorCode; a scan whose start lies above its end throws a
 * plain Exception instead.
 */
using System;
using System.Collections.Generic;
using Melmevan.SHDLC;
using Xunit;

namespace Melmevan.SHDLC.Tests
{
  /// <summary>
  /// Jobs 1 to 5 of the connection: ports, locks, scans, raw frames, error texts.
  /// </summary>
  public class ConnectionTests : StandInBus
  {
    [Fact]
    public void OpenAndClosePort()
    {
      // An open port has a non-zero handle, and ClosePort sets it back to 0.
      Assert.NotEqual(0u, Connection.PortHandle);
      Assert.Equal(Port, Connection.ComPort);
      Assert.Equal(115200, Connection.BaudRate);
      Connection.GetPortInformation(out PortType type, out string config);
      Assert.Equal(PortType.Serial, type);
      // The configuration text round-trips in the form "COM<port>, <baud>, echoOn|echoOff".
      Assert.Equal("COM" + Port + ", 115200, echoOn", config);
      Connection.ClosePort();
      Assert.Equal(0u, Connection.PortHandle);

      Connection.Open("COM" + Port + ", 57600, echoOff");
      Connection.GetPortInformation(out type, out config);
      Assert.Equal("COM" + Port + ", 57600, echoOff", config);
      Connection.ClosePort();
      // Reopening with the first settings lets Device() reach the device at 0 again.
      Connection.OpenPort(PortType.Serial, "COM" + Port + ", 115200, echoOn");
      Assert.Equal("SFC5400", Device().ProductName);
    }

    [Fact]
    public void PortMistakesThrowShdlcException()
    {
      var other = new ShdlcConnection();
      // A semicolon in place of the comma makes the text malformed, and the message names the port
      // configuration.
      var malformed = Assert.Throws<ShdlcException>(() => other.Open("COM1; 115200"));
      Assert.Contains("port configuration", malformed.Message);
      // A second connection cannot open a port that Connection already holds.
      Assert.Throws<ShdlcException>(() => other.Open("COM" + Port + ", 115200, echoOn")); // already open
      Assert.Throws<ShdlcException>(() => other.OpenPort((PortType)7, "COM200, 115200, echoOn"));
      Connection.ClosePort();
      // Closing an already closed port throws instead of doing nothing.
      Assert.Throws<ShdlcException>(() => Connection.ClosePort());
    }

    [Fact]
    public void LockAndUnlockPort()
    {
      Connection.LockPort();
      // Locks do not nest: a second LockPort throws, and so does UnlockPort without a lock.
      Assert.Throws<ShdlcException>(() => Connection.LockPort());
      Connection.UnlockPort();
      Assert.Throws<ShdlcException>(() => Connection.UnlockPort());
    }

    [Fact]
    public void ScanForDevicesReportsEachAddress()
    {
      var events = new List<ShdlcConnection.ScanProgressEventArg>();
      Connection.ScanProgress += (sender, e) => events.Add(e);

      // Both ends are scanned, so addresses 0 through 5 give six ScanProgress events, one per
      // address in order; CurrentDevice is null where nothing answered.
      List<DeviceListEntry> found = Connection.ScanForDevices(0, 5, 50, false);

      Assert.Equal(new byte[] { 0, 3 }, found.ConvertAll(d => d.DeviceAddress).ToArray());
      Assert.Equal("SFC5400", found[1].ProductName);
      Assert.Equal("SFC5400-SIM", found[1].ArticleCode);
      Assert.NotEqual(found[0].SerialNumber, found[1].SerialNumber);
      Assert.Equal(6, events.Count);
      Assert.Equal(3, events[3].CurrentAddress);
      Assert.Equal(found[1].SerialNumber, events[3].CurrentDevice.Value.SerialNumber);
      Assert.Null(events[1].CurrentDevice);

      events.Clear();
      // With the last argument true the scan stops at the first device, so addresses 1, 2 and 3
      // give three events and one entry.
      found = Connection.ScanForDevices(1, 10, 50, true);
      Assert.Single(found);
      Assert.Equal(3, events.Count); // stops at the device at 3
      // Assert.Throws matches the exact type, so this is a plain Exception, not a ShdlcException.
      Assert.Throws<Exception>(() => Connection.ScanForDevices(5, 4, 50, false));
    }

    [Fact]
    public void RawFramesAndBroadcasts()
    {
      // 0x67 sub-command 0x04 writes the flow sensors selection mask, 0x84 reads it back
      Connection.Transceive(0, 100, 0x67, new byte[] { 0x04, 0x03 }, out byte state, out byte[] rx);
      Assert.Equal(0, state);
      Assert.Empty(rx);
      Connection.Transceive(0, 100, 0x67, new byte[] { 0x84 }, out state, out rx);
      Assert.Equal(new byte[] { 0x03 }, rx);

      // The broadcast itself gets no reply; GetBroadcastResponse then collects device 3's answer,
      // and the read-back shows the broadcast also set device 3's mask to 0x02.
      Connection.TransmitBroadcast(0x67, new byte[] { 0x04, 0x02 });
      Connection.GetBroadcastResponse(3, 100, out byte cmd, out state, out rx);
      Assert.Equal(0x67, cmd);
      Assert.Equal(0, state);
      Connection.Transceive(3, 100, 0x67, new byte[] { 0x84 }, out state, out rx);
      Assert.Equal(new byte[] { 0x02 }, rx);
      // one answer per broadcast
      Assert.Throws<ShdlcException>(() => Connection.GetBroadcastResponse(3, 100, out cmd, out state, out rx));
    }

    [Fact]
    public void RawFrameMistakesThrow()
    {
      // No device answers at 9, so the exchange ends in a timeout.
      var timeout = Assert.Throws<ShdlcException>(() => Connection.Transceive(9, 100, 0x67, new byte[] { 0x84 }, out byte state, out byte[] rx));
      Assert.Contains("Timeout", timeout.Message);
      Assert.Throws<ShdlcException>(() => Connection.GetBroadcastResponse(9, 100, out byte cmd, out byte state, out byte[] rx));
      // The device reports 0x7F as an unknown command, and that state comes back as an exception.
      var unknown = Assert.Throws<ShdlcException>(() => Connection.Transceive(0, 100, 0x7F, new byte[] { 0x00 }, out byte state, out byte[] rx));
      Assert.Contains("unknown command", unknown.Message);
    }

    [Fact]
    public void ErrorTexts()
    {
      var ex = Assert.Throws<ShdlcException>(() => Connection.Transceive(9, 100, 0x67, new byte[] { 0x84 }, out byte state, out byte[] rx));
      // The Message is the translated ErrorCode, and a ShdlcDevice gives the same text.
      Assert.Equal(ex.Message, Connection.TranslateErrorCode(ex.ErrorCode));
      Assert.Equal(ex.Message, new ShdlcDevice(Connection, 0).TranslateErrorCode(ex.ErrorCode));
      Assert.Equal("No error.", Connection.TranslateErrorCode(0));
      Assert.NotEqual(ex.Message, Connection.TranslateErrorCode(0xFFFF));
    }
  }
}
