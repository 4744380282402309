/*
 * Receives label records over TCP, answers each one and saves them to a file, and can send a saved
 * file to another address. The receive button starts a worker thread that runs Start, then
 * CreateServer, which waits for one connection and passes it to SaveLabelFromTcp to parse, answer
 * and save. The test button loads a file into labelList, and SendLabelPart sends each record and
 * checks the reply. The volatile flags coordinate the UI with that worker.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SaveLabelFromCL_Works {
	public partial class Form1 : Form {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private System.Net.Sockets.TcpListener server = null;
		/// <summary>
		/// Raw records of one label, kept byte for byte; every receive and every test replaces the
		/// list.
		/// </summary>
		private List<byte[]> labelList = null;
		
		private volatile bool bStarted = false;
		/// <summary>
		/// Set by the UI to ask the listen loop to quit. The loop clears it on exit, which is how
		/// the UI sees that the stop took effect; when it did not, the UI clears it itself.
		/// </summary>
		private volatile bool bEndServer = false;
		private System.Threading.Thread threadServer = null;
		private static SaveFileDialog saveLabelDlg = new SaveFileDialog();

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		public Form1() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Fills the editable address part with three random bytes; bytes 10, 200 and 3 give
		/// 10.200.3, so the full address becomes 127.10.200.3.
		/// </summary>
		void ButtonGenerateIPClick(object sender, EventArgs e) {
			
			byte[] bytes = new byte[3];
			Random rnd = new Random();
			
			rnd.NextBytes(bytes);
			textBoxIP2.Text = bytes[0].ToString() + "." + bytes[1].ToString() + "." + bytes[2].ToString();
		}

		void ButtonWaitLabelClick(object sender, EventArgs e) {
			if (!bStarted) {
				threadServer = new System.Threading.Thread(Start);
				// STA is needed because SaveLabelFromTcp shows a SaveFileDialog on this thread.
				threadServer.TrySetApartmentState(System.Threading.ApartmentState.STA);
				threadServer.Start();
			}			
			else {
				// The worker has already ended, for example after its 150 s wait, so the flag is
				// reset and a new worker is started.
				if (!threadServer.IsAlive) {
					bStarted = false;
					ButtonWaitLabelClick(null, null);
				}
				else if (MessageBox.Show("В данный момент приложение ждет этикетку от CL-Works, хотите его остановить?", "Получиние этикетки", MessageBoxButtons.YesNo) == DialogResult.Yes) {
					bEndServer = true;
					// Checks up to 20 times, 100 ms apart, so the UI waits about 2 s at most.
					for(int i=0; i<20; i++) {
						System.Threading.Thread.Sleep(100);
						if (!threadServer.IsAlive)
							break;
					}
					
					// If the flag is still set, the listen loop never saw the request, for example
					// because the worker is inside the save dialog.
					if (!bEndServer) {
						bStarted = false;
						SetTextBegin();
					}
					else {
						bEndServer = false;
						MessageBox.Show("Не удалось остановить сервер, возможно открыть диалог сохранения!");
					}
				}
			}
			
		}
		
		void SetTextBegin() {
			// Invoke moves the change to the UI thread, since CreateServer calls this from the
			// worker.
			this.Invoke(new System.Threading.ThreadStart(() => {
				buttonWaitLabel.Text = "Получить и сохранить";
			}));
			
		}
		
		void SetTextEnd() {
			this.Invoke(new System.Threading.ThreadStart(() => {
				buttonWaitLabel.Text = "Остановить";
			}));
		}
		
		void Start() {
			System.Net.IPAddress ip;
			int nport;
			
			try {
				// Controls are read through Invoke because this runs on the worker; the two boxes
				// are joined, so 127. and 0.1.1 give 127.0.1.1.
				ip = System.Net.IPAddress.Parse((string)this.Invoke(new Func<string>(() => textBoxIP1.Text + textBoxIP2.Text)));
				// Parsing as ushort limits the port to 0..65535; 70000 throws OverflowException,
				// which the general handler catches.
				nport = ushort.Parse((string)this.Invoke(new Func<string>(() => textBoxPort.Text)));
			} catch(FormatException e) {
				MessageBox.Show("Проверьте введенные данные.\n\n" + e.ToString());
				return;
			} catch(Exception e) {
				MessageBox.Show("Ошибка получения этикетки.\n\n" + e.ToString());
				return;
			}
			bStarted = true;
			SetTextEnd();
			CreateServer(ip, nport);
		}
		
		void CreateServer(System.Net.IPAddress ip, int port)
		{
			server = new System.Net.Sockets.TcpListener(ip, port);
			server.Start(1);
			DateTime dt = DateTime.Now;
			
			// Polls instead of blocking so that a stop request is noticed; gives up after 150 s.
			while(DateTime.Now.Subtract(dt).TotalMilliseconds < 150 * 1000) {
				if (server.Pending()) {
					try {
						using(System.Net.Sockets.TcpClient client = server.AcceptTcpClient())
							SaveLabelFromTcp(client);
					} catch(Exception e) {
						MessageBox.Show("Ошибка получения этикетки.\n\n" + e.ToString());
					}
					// Reached whether or not handling failed, so the next click starts a fresh
					// worker.
					bStarted = false;
					SetTextBegin();
					break;
				}
				else if (bEndServer) {
					bEndServer = false;
					break;
				}
					
			}
			
			server.Stop();
			server = null;
		}
		
		void SaveLabelFromTcp(System.Net.Sockets.TcpClient client)
		{
			labelList = new List<byte[]>();
			System.IO.BinaryReader rd = new System.IO.BinaryReader(client.GetStream());
			int i;
			
			while(true) {
				System.Threading.Thread.Sleep(16);
				
				// When nothing is waiting, up to 2 s of silence is allowed; after that the
				// transfer counts as finished.
				if (client.Available == 0) {
					// wait for answer 2 seconds
					DateTime dt = DateTime.Now;
					while(DateTime.Now.Subtract(dt).TotalMilliseconds < 2 * 1000 && client.Available <= 0) {}
					if (client.Available == 0)
						break;
				}
				
				byte[] header = rd.ReadBytes(2);
				
				System.IO.MemoryStream msHeader = new System.IO.MemoryStream();
				System.IO.BinaryWriter wrHeader = new System.IO.BinaryWriter(msHeader);
				
				wrHeader.Write(header);
				wrHeader.Write(0U);
				wrHeader.Write((byte)44);
				
				// Expected record: two header bytes with fixed values, a zero 32-bit value, a
				// fixed byte, a little-endian 16-bit length, one byte, length data bytes and three
				// trailing bytes; a length of 10 gives a 23-byte record.
				if (header.Length < 2 || header[0] != 0x57 || (header[1] != 0x41 && header[1] != 0x4A) || rd.ReadUInt32() != 0 || rd.ReadByte() != 44)
					throw new Exception("Error format label 1!");
				
				ushort length = rd.ReadUInt16();
				wrHeader.Write(length);
				wrHeader.Write(rd.ReadByte());
				
				byte[] data = rd.ReadBytes(length);
				byte[] end = rd.ReadBytes(3);
				
				wrHeader.Write(data);
				wrHeader.Write(end);
				
				if (end.Length < 3 || end[2] != 13)
					throw new Exception("Error format label 2!");
				
				wrHeader.Flush();
				wrHeader.Close();
				
				labelList.Add(msHeader.ToArray());
				
				// Builds the 17-byte reply: 0x47, the second header byte, 32-bit 1, the fixed
				// byte, 16-bit 4, the first four data bytes between two 58s, a checksum and 13.
				msHeader = new System.IO.MemoryStream();
				wrHeader = new System.IO.BinaryWriter(msHeader);
				
				wrHeader.Write((byte)0x47);
				wrHeader.Write(header[1]);
				wrHeader.Write(1U);
				wrHeader.Write((byte)44);
				wrHeader.Write((ushort)4);
				
				wrHeader.Write((byte)58);
				// A record with fewer than four data bytes makes this Write throw, which ends the
				// transfer.
				wrHeader.Write(data, 0, 4);
				wrHeader.Write((byte)58);
				
				wrHeader.Flush();
				
				byte[] buffer = msHeader.ToArray();
				// The checksum adds every byte from index 2 on, modulo 256; data bytes 1, 2, 3, 4
				// give 1+44+4+58+10+58 = 175.
				int checksum = buffer[2];
				for(i=3; i<buffer.Length; i++)
					checksum += buffer[i];
				
				checksum %= 256;
				
				wrHeader.Write((byte)checksum);
				wrHeader.Write((byte)13);
				
				wrHeader.Flush();
				
				buffer = msHeader.ToArray();
				
				wrHeader = new System.IO.BinaryWriter(client.GetStream());
				
				System.Threading.Thread.Sleep(10);
				wrHeader.Write(buffer, 0, buffer.Length);
				wrHeader.Flush();
				
			}
			
			if (labelList.Count < 2)
				throw new Exception("Read fail, bad length");

			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "*.lfcl|*.lfcl";
			
			if (dlg.ShowDialog() != DialogResult.OK)
				return;
			
			using(System.IO.Stream outfile = System.IO.File.Create(dlg.FileName))
			using(System.IO.BinaryWriter wr = new System.IO.BinaryWriter(outfile)) {
				// ButtonTestClick reads back this layout: a length-prefixed signature string,
				// version 1, the record count, then each record as a 32-bit length and its bytes.
				wr.Write("PribeVanLabelFormatCL-J");
				wr.Write(1); // Format version 1.0 etc.
				
				wr.Write(labelList.Count);
				
				for(i=0;i<labelList.Count; i++) {
					wr.Write(labelList[i].Length);
					wr.Write(labelList[i]);
				}
			}
		}
		
		void ButtonTestClick(object sender, EventArgs e) {
			System.Net.IPAddress ip;
			int port;
			
			if (!System.Net.IPAddress.TryParse(textBoxIPScale.Text, out ip))
				MessageBox.Show("Неверный IP-адрес весов");
			else if (!int.TryParse(textBoxPortScale.Text, out port))
				MessageBox.Show("Неверный порт весов");
			else {
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "*.lfcl|*.lfcl";
				
				if (dlg.ShowDialog() != DialogResult.OK)
					return;
				
				using(System.IO.Stream file = System.IO.File.OpenRead(dlg.FileName)) {
					System.IO.BinaryReader rd = new System.IO.BinaryReader(file);
					string s = rd.ReadString();
					if (s != "PribeVanLabelFormatCL-J") {
						MessageBox.Show("BAD Format file.");
						return;
					}
					
					int version = rd.ReadInt32();
					
					if (version == 1) {
						int count = rd.ReadInt32();
						labelList = new List<byte[]>();
						
						for(int i=0; i<count; i++) {
							int length = rd.ReadInt32();
							labelList.Add(rd.ReadBytes(length));
						}
						
					}
					else {
						MessageBox.Show("Неверная версия файла.");
						return;
					}
					
				}
				
				int nTest = SendLabelPart(labelList, ip, port);
				
				if (nTest == 1)
					MessageBox.Show("Не удалось отправить данные в весы!");
				else if (nTest == 2)
					MessageBox.Show("Весы в ответ прислали неверные данные!");
				else
					MessageBox.Show("Все прошло успешно.");
				
				MessageBox.Show("Тест завершен!");

			}
		}
		
		/// <summary>
		/// Returns 0 when every record got a valid reply, 1 on a connect or write failure, and 2 on
		/// a missing or wrong reply.
		/// </summary>
		int SendLabelPart(List<byte[]> label, System.Net.IPAddress ip, int port)
		{
			byte[] check_accept = new byte[17];
			
			using(System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient()) {
				client.ReceiveTimeout = client.SendTimeout = 100;
				
				System.IO.Stream ns = null;
				
				try {
					client.Connect(ip, port);
					ns = client.GetStream();
				} catch {
					return 1;
				}
				
				foreach (byte[] item in label) {
					
					try {
						ns.Write(item, 0, item.Length);
					} catch {
						return 1;
					}

					try {
						// clear check accept buffer
						for(int i=0; i<check_accept.Length; i++) {
							check_accept[i] = 0;
							DateTime dt = DateTime.Now;
							while(true) {
								try {
									ns.Read(check_accept, i, 1);
									break;
								} catch(Exception e) {
									if (DateTime.Now.Subtract(dt).TotalMilliseconds > 5 * 1000)
										throw e;
								}
							}
						}
						
						// 71 equals the 0x47 that SaveLabelFromTcp puts first in its reply, and 13
						// is its last byte.
						if (check_accept[check_accept.Length-1] != 13 || check_accept[0] != 71)
							return 2;
					} catch {
						return 2;
					}
				}
			}
			
			return 0;
			
		}
	}
}
