using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace SaveLabelFromCL_Works.Tests {
	/// <summary>
	/// Starts the program through Program.Main on a thread with its own message loop for each test,
	/// drives Form1's handlers and answers its dialogs and message boxes through
	/// Application.OpenForms. The peers are the stand-ins of stubs/, on loopback.
	/// </summary>
	public class Form1Tests : IDisposable {
		/// <summary>
		/// Written first in every label file, read back by the receive test and written by
		/// WriteLabel.
		/// </summary>
		const string Marker = "PribeVanLabelFormatCL-J";
		const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
		/// <summary>
		/// The first block has letter A and the later ones J; ReceiveFailure shows that a B header
		/// and a lone A block are both rejected.
		/// </summary>
		static readonly string[] Letters = { "A:FIRST-BLOCK", "J:SECOND-BLOCK", "J:THIRD" };
		static readonly List<byte[]> Blocks = Letters.Select(Stubs.Stubs.Block).ToList();
		readonly Thread ui;
		readonly Form1 form;
		
		public Form1Tests() {
			// The entry point is invoked with no arguments and its message loop runs on this
			// thread until the last form closes.
			ui = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			// Blocks until Form1 has a handle, since Invoke on it fails before then.
			form = (Form1)WaitForm(typeof(Form1).FullName);
		}
		
		public void Dispose() {
			foreach (Form open in OpenForms())
				open.Invoke(new Action(open.Close));
			// Bounded, so a program stuck in a dialog cannot hang the test run.
			ui.Join(5000);
		}
		
		[Fact]
		public void GenerateFillsThreeOctetsOfTheReceiveAddress() {
			Set("textBoxIP2", "");
			// Invoke waits for the handler, so the text is final when read.
			form.Invoke(new Action(() => Call("ButtonGenerateIPClick", null, null)));
			string[] octets = Text("textBoxIP2").Split('.');
			Assert.Equal(3, octets.Length);
			Assert.All(octets, octet => byte.Parse(octet));
			IPAddress ip;
			// Checks that the fixed prefix in textBoxIP1 plus the three generated octets form one
			// valid address.
			Assert.True(IPAddress.TryParse(Text("textBoxIP1") + Text("textBoxIP2"), out ip));
		}
		
		[Fact]
		public void ReceiveAnswersEachBlockAndSavesTheLabel() {
			int port = FreePort();
			Set("textBoxPort", port.ToString());
			Click("ButtonWaitLabelClick");
			// Succeeds only if every block got a well-formed 17-byte reply.
			Assert.True(SendWhenListening(port, Letters));
			string path = TempLabel();
			Choose(path);
			// The button caption returns only after the save finishes, so the file is complete
			// when read.
			WaitFor(() => Text("buttonWaitLabel") == "Получить и сохранить");
			using (BinaryReader rd = new BinaryReader(File.OpenRead(path))) {
				// The file layout: length-prefixed marker, version 1, block count, then each block
				// with an Int32 length.
				Assert.Equal(Marker, rd.ReadString());
				Assert.Equal(1, rd.ReadInt32());
				Assert.Equal(Blocks.Count, rd.ReadInt32());
				foreach (byte[] block in Blocks)
					Assert.Equal(block, rd.ReadBytes(rd.ReadInt32()));
			}
		}
		
		[Fact]
		public void SecondPressStopsListening() {
			int port = FreePort();
			Set("textBoxPort", port.ToString());
			Click("ButtonWaitLabelClick");
			// The port can no longer be bound once the program listens on it.
			WaitFor(() => !Binds("127.0.1.1", port));
			Click("ButtonWaitLabelClick");
			Assert.StartsWith("В данный момент приложение ждет этикетку", Answer(DialogResult.Yes));
			WaitFor(() => Text("buttonWaitLabel") == "Получить и сохранить");
			// Being able to bind the port again shows the listener was released.
			Assert.True(Binds("127.0.1.1", port));
		}
		
		[Fact]
		public async Task UploadSendsTheSavedBlocksToTheScale() {
			TcpListener listener = Listen();
			Task<List<byte[]>> scale = Task.Run(() => Stubs.Stubs.Scale(listener));
			Set("textBoxIPScale", "127.0.0.1");
			Set("textBoxPortScale", Port(listener).ToString());
			Click("ButtonTestClick");
			Choose(WriteLabel(Marker, 1));
			Assert.Equal("Все прошло успешно.", Answer(DialogResult.OK));
			Assert.Equal("Тест завершен!", Answer(DialogResult.OK));
			Assert.Equal(Blocks, await scale);
		}
		
		[Fact]
		public void ReceiveRejectsABadAddressAWrongHeaderAndASingleBlock() {
			Set("textBoxIP2", "0.1.x");
			Click("ButtonWaitLabelClick");
			Assert.StartsWith("Проверьте введенные данные.", Answer(DialogResult.OK));
			Set("textBoxIP2", "0.1.1");
			// Out of the TCP port range of 0 to 65535.
			Set("textBoxPort", "70000");
			Click("ButtonWaitLabelClick");
			Assert.StartsWith("Ошибка получения этикетки.", Answer(DialogResult.OK));
			Assert.Contains("Error format label 1!", ReceiveFailure("B:WRONG-HEADER"));
			Assert.Contains("Read fail, bad length", ReceiveFailure("A:ONLY-BLOCK"));
		}
		
		[Fact]
		public void UploadReportsABadAddressABadFileAndABadScale() {
			Set("textBoxIPScale", "127.0.0.x");
			Click("ButtonTestClick");
			Assert.Equal("Неверный IP-адрес весов", Answer(DialogResult.OK));
			Set("textBoxIPScale", "127.0.0.1");
			Click("ButtonTestClick");
			Choose(WriteLabel("OtherFormat", 1));
			Assert.Equal("BAD Format file.", Answer(DialogResult.OK));
			Click("ButtonTestClick");
			Choose(WriteLabel(Marker, 2));
			Assert.Equal("Неверная версия файла.", Answer(DialogResult.OK));
			
			// Nothing listens on this port, so the connection fails, and that path returns 1.
			Assert.Equal(1, Call("SendLabelPart", Blocks, IPAddress.Loopback, FreePort()));
			TcpListener listener = Listen();
			Task.Run(() => {
				using (TcpClient peer = listener.AcceptTcpClient()) {
					NetworkStream stream = peer.GetStream();
					// Seventeen zero bytes are a reply of the right length but the wrong content;
					// the peer then drains until closed, and this case returns 2.
					stream.Write(new byte[17], 0, 17);
					while (stream.Read(new byte[64], 0, 64) > 0) {}
				}
			});
			Assert.Equal(2, Call("SendLabelPart", Blocks, IPAddress.Loopback, Port(listener)));
			listener.Stop();
		}
		
		/// <summary>
		/// Listens through the button for blocks from the editor stand-in, returns the message that
		/// the program shows and checks that it stopped listening.
		/// </summary>
		string ReceiveFailure(params string[] blocks) {
			int port = FreePort();
			Set("textBoxPort", port.ToString());
			Click("ButtonWaitLabelClick");
			// Sent from a task because the message box blocks the program until Answer dismisses
			// it.
			Task.Run(() => SendWhenListening(port, blocks));
			string text = Answer(DialogResult.OK);
			WaitFor(() => Binds("127.0.1.1", port));
			return text;
		}
		
		/// <summary>
		/// Sends the blocks as the label editor once the program listens on 127.0.1.1:port.
		/// </summary>
		static bool SendWhenListening(int port, params string[] blocks) {
			bool repliesOk = false;
			// Connecting is retried until the listener is up; until then the connection is refused
			// with a SocketException.
			WaitFor(() => {
				try {
					repliesOk = Stubs.Stubs.Send("127.0.1.1", port, blocks);
					return true;
				} catch (SocketException) {
					return false;
				}
			});
			return repliesOk;
		}
		
		object Call(string method, params object[] args) {
			return typeof(Form1).GetMethod(method, Private).Invoke(form, args);
		}
		
		void Click(string handler) {
			// The null arguments fill the handler's sender and EventArgs parameters.
			form.BeginInvoke(new Action(() => Call(handler, null, null)));
		}
		
		Control Field(string name) {
			return (Control)typeof(Form1).GetField(name, Private).GetValue(form);
		}
		
		string Text(string control) {
			return (string)form.Invoke(new Func<string>(() => Field(control).Text));
		}
		
		void Set(string control, string text) {
			form.Invoke(new Action(() => Field(control).Text = text));
		}
		
		static List<Form> OpenForms() {
			while (true) {
				try {
					// Enumerating the collection from this thread throws InvalidOperationException
					// if the UI thread opens or closes a form meanwhile, so it retries.
					return Application.OpenForms.Cast<Form>().ToList();
				} catch (InvalidOperationException) {
				}
			}
		}
		
		static void WaitFor(Func<bool> condition) {
			// Polls every 50 ms and fails the test after 15 seconds.
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!condition()) {
				Assert.True(DateTime.Now < end, "timed out");
				Thread.Sleep(50);
			}
		}
		
		static Form WaitForm(string type) {
			Form found = null;
			// Requires a created handle so callers can Invoke on the form.
			WaitFor(() => (found = OpenForms().FirstOrDefault(open => open.GetType().FullName == type && open.IsHandleCreated)) != null);
			return found;
		}
		
		/// <summary>
		/// Answers the message box that shows next and returns its text.
		/// </summary>
		static string Answer(DialogResult result) {
			Form box = WaitForm("System.Windows.Forms.MessageBox+MessageBoxForm");
			// Reads the text from the box form's private field, since it shows in no public
			// member.
			string text = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
			// Setting DialogResult closes the modal box, and the handler goes on with that answer.
			box.Invoke(new Action(() => box.DialogResult = result));
			WaitFor(() => !OpenForms().Contains(box));
			return text;
		}
		
		/// <summary>
		/// Answers the file dialog that shows next with the path.
		/// </summary>
		static void Choose(string path) {
			Form dialog = WaitForm("System.Windows.Forms.CommonDialog+DialogForm");
			dialog.Invoke(new Action(() => {
				// The editable combo box is the file name field, and accepting submits that path.
				dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				((Button)dialog.AcceptButton).PerformClick();
			}));
			WaitFor(() => !OpenForms().Contains(dialog));
		}
		
		static string TempLabel() {
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lfcl");
		}
		
		static string WriteLabel(string marker, int version) {
			string path = TempLabel();
			using (BinaryWriter wr = new BinaryWriter(File.Create(path))) {
				wr.Write(marker);
				wr.Write(version);
				wr.Write(Blocks.Count);
				foreach (byte[] block in Blocks) {
					wr.Write(block.Length);
					wr.Write(block);
				}
			}
			return path;
		}
		
		static TcpListener Listen() {
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			return listener;
		}
		
		static int Port(TcpListener listener) {
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}
		
		static int FreePort() {
			TcpListener probe = Listen();
			int port = Port(probe);
			probe.Stop();
			return port;
		}
		
		/// <summary>
		/// True when the port is free on that address; the tests read false as the program
		/// listening.
		/// </summary>
		static bool Binds(string ip, int port) {
			TcpListener probe = new TcpListener(IPAddress.Parse(ip), port);
			try {
				probe.Start();
				probe.Stop();
				return true;
			} catch (SocketException) {
				return false;
			}
		}
	}
}
