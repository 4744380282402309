// Stand-ins for the two peers that these machines lack: "send" plays the CL-Works label editor,
// which connects and sends a label block by block; "scale" plays the label scale that receives
// an upload test. Both use the block layout that Form1 reads and replies with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs {
	public static class Stubs {
		static int Main(string[] args) {
			if (args.Length >= 3 && args[0] == "send") {
				string[] blocks = new string[args.Length - 3];
				Array.Copy(args, 3, blocks, 0, blocks.Length);
				return Send(args[1], int.Parse(args[2]), blocks) ? 0 : 1;
			}
			if (args.Length == 2 && args[0] == "scale") {
				TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
				listener.Start();
				Scale(listener);
				return 0;
			}
			Console.Error.WriteLine("usage: send HOST PORT LETTER:TEXT... | scale PORT");
			return 2;
		}
		
		/// <summary>
		/// first, letter, UInt32 number, 44, UInt16 data length, 58, data, 58, checksum, 13; the
		/// checksum is the sum of the bytes from the third on, modulo 256.
		/// </summary>
		public static byte[] Frame(byte first, byte letter, uint number, byte[] data) {
			MemoryStream ms = new MemoryStream();
			BinaryWriter wr = new BinaryWriter(ms);
			wr.Write(first);
			wr.Write(letter);
			wr.Write(number);
			wr.Write((byte)44);
			wr.Write((ushort)data.Length);
			wr.Write((byte)58);
			wr.Write(data);
			wr.Write((byte)58);
			wr.Flush();
			wr.Write(Checksum(ms.ToArray(), (int)ms.Length));
			wr.Write((byte)13);
			wr.Flush();
			return ms.ToArray();
		}
		
		/// <summary>
		/// The block that the label editor sends for a LETTER:TEXT argument.
		/// </summary>
		public static byte[] Block(string block) {
			return Frame((byte)'W', (byte)block[0], 0, Encoding.ASCII.GetBytes(block.Substring(2)));
		}
		
		static byte Checksum(byte[] bytes, int end) {
			int sum = 0;
			for (int i = 2; i < end; i++)
				sum += bytes[i];
			return (byte)(sum % 256);
		}
		
		/// <summary>
		/// Sends each LETTER:TEXT block as the label editor would and checks each 17-byte reply.
		/// </summary>
		public static bool Send(string host, int port, string[] blocks) {
			bool allOk = true;
			using (TcpClient client = new TcpClient(host, port)) {
				NetworkStream stream = client.GetStream();
				BinaryReader rd = new BinaryReader(stream);
				foreach (string block in blocks) {
					byte letter = (byte)block[0];
					byte[] frame = Block(block);
					stream.Write(frame, 0, frame.Length);
					byte[] reply = rd.ReadBytes(17);
					bool ok = reply.Length == 17 && reply[0] == 0x47 && reply[1] == letter && reply[16] == 13 && reply[15] == Checksum(reply, 15);
					Console.WriteLine(BitConverter.ToString(reply) + (ok ? " ok" : " bad"));
					allOk &= ok;
				}
			}
			return allOk;
		}
		
		/// <summary>
		/// Takes one connection, prints and answers each block as the scale would, and returns the
		/// blocks once the peer closes.
		/// </summary>
		public static List<byte[]> Scale(TcpListener listener) {
			List<byte[]> blocks = new List<byte[]>();
			using (TcpClient client = listener.AcceptTcpClient()) {
				NetworkStream stream = client.GetStream();
				BinaryReader rd = new BinaryReader(stream);
				while (true) {
					byte[] head = rd.ReadBytes(9);
					if (head.Length < 9)
						break;
					byte[] rest = rd.ReadBytes(BitConverter.ToUInt16(head, 7) + 4);
					byte[] block = new byte[head.Length + rest.Length];
					head.CopyTo(block, 0);
					rest.CopyTo(block, head.Length);
					blocks.Add(block);
					Console.WriteLine(BitConverter.ToString(block));
					byte[] data = new byte[4];
					Array.Copy(rest, 1, data, 0, 4);
					byte[] reply = Frame(0x47, head[1], 1, data);
					stream.Write(reply, 0, reply.Length);
				}
			}
			listener.Stop();
			return blocks;
		}
	}
}
