/*
 * Exercises two serial devices. The first is clsInterProcIO, which sends text and binary commands
 * to a BoardProcess running a board model and raises one event per reply and one per binary byte.
 * The second is clsCommPort writing to the peer of a pty. A pty with nothing behind it shows how
 * SendCommand fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using Dalleno.CE.DeviceIO;
using Xunit;

/// <summary>clsInterProcIO against the controller board stand-in, and the printer port.</summary>
public class DeviceIOTests
{
	[Fact]
	public void SendCommand_RaisesReplyAndBinaryBytesBeforeIt()
	{
		using (BoardProcess board = new BoardProcess(42, "Firmware=1.2.3.4\nTouch=C\nCellVolts=2.1\n"))
		{
			clsInterProcIO io = new clsInterProcIO();
			Assert.True(io.Setup(42));
			List<string> events = new List<string>();
			List<byte> bytes = new List<byte>();
			// Each reply is logged with the count of binary bytes seen so far, which shows whether
			// data came before the reply.
			io.EResponseAvailable += delegate(int ec, string data) { events.Add(ec + ":" + data + ":" + bytes.Count); };
			io.EBinDataAvailable += delegate(byte b) { bytes.Add(b); };
			byte err;
			Assert.True(io.SendCommand("RS", "", out err, 5, 0, true));
			// RS answers with code 128 and the firmware from the model text.
			Assert.Equal("128:1.2.3.4:0", events[0]);
			Assert.True(io.SendCommand("LP", "2, 0, 0, 0, 4, 4, 0, 0, 11, 0, 1, 0, 2048, 0, 0, 0, 0, 0, 10, -0.1, 0, 800, 1, 0, 0, 0, 0", out err, 5, 0, true));
			Assert.True(io.SendBinaryCommand("LW", new byte[] { 0, 0, 1, 0, 2, 0, 0, 8 }, out err, 5, 0, true));
			Assert.True(io.SendCommand("PM", "", out err, 5, 0, true));
			Assert.True(io.SendCommand("RR", "0,10", out err, 5, 60, true));
			// The fifth reply, to RR, comes only after all 60 binary bytes of its read.
			Assert.Equal("128::60", events[4]);
			// X of frame 0 is the DC count: 2.1 V / 1.04e-3 per count.
			Assert.Equal(2019, (short)(bytes[4] | bytes[5] << 8));
			Assert.True(io.SendCommand("XX", "", out err, 5, 0, true));
			// An unknown command answers 129 and adds no bytes.
			Assert.Equal("129:unknown command:60", events[5]);
			io.Dispose();
		}
	}

	[Fact]
	public void SendCommand_WithNoBoard_FailsWithinTimeout()
	{
		using (PtyPair pty = new PtyPair(43))
		{
			clsInterProcIO io = new clsInterProcIO();
			Assert.True(io.Setup(43));
			byte err;
			DateTime start = DateTime.Now;
			// Nothing answers on the peer, so the call gives false with err 2, within 3 s for the
			// 1 passed here.
			Assert.False(io.SendCommand("RS", "", out err, 1, 0, true));
			Assert.Equal(2, err);
			Assert.True((DateTime.Now - start).TotalSeconds < 3);
			io.Dispose();
			// After Dispose, the same call fails with err 1.
			Assert.False(io.SendCommand("RS", "", out err, 1, 0, true));
			Assert.Equal(1, err);
		}
	}

	[Fact]
	public void PrinterPort_WritesBytesAndRaisesActivity()
	{
		using (PtyPair pty = new PtyPair(44))
		{
			int activity = 0;
			// EActivity is static, so the handler is removed before the port is disposed;
			// otherwise it would keep counting in later tests.
			Dalleno.CE.DeviceIO.clsCommPort.CommPortActivity handler = delegate { activity++; };
			Dalleno.CE.DeviceIO.clsCommPort.EActivity += handler;
			clsCommPort port = new clsCommPort(44);
			port.BaudRate = 19200;
			port.Parity = Parity.None;
			port.StopBits = StopBits.None;
			port.FlowControl = clsCommPort.enFlowControl.flCTS_RTS;
			port.Encoding = new ASCIIEncoding();
			port.Open();
			SerialPort peer = new SerialPort(pty.Peer);
			peer.ReadTimeout = 2000;
			peer.Open();
			Assert.True(port.Write(new byte[] { 27, 0x40 }));
			Assert.True(port.Write("A"));
			Assert.Equal(27, peer.ReadByte());
			Assert.Equal(0x40, peer.ReadByte());
			Assert.Equal('A', peer.ReadByte());
			Assert.True(port.TxBufEmpty);
			// One activity per Write call, not per byte.
			Assert.Equal(2, activity);
			Dalleno.CE.DeviceIO.clsCommPort.EActivity -= handler;
			port.Dispose();
			peer.Close();
			Assert.False(port.Write("B"));
		}
	}
}
