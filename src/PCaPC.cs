/*
 * Links two running copies of the program over TCP, one listening as server and one connecting as
 * client, and exchanges short text frames made of a start marker, a three-digit code, an optional
 * body and an end marker. ConectaPCaPC starts either a thread that accepts sockets or a thread
 * that connects. Each side then runs a reader thread that checks its socket every 80 ms and hands
 * decoded text to SeparaLineas through principal.Invoke. SeparaLineas buffers text until it ends
 * with the end marker, splits it into frames and passes each one to InterpretaRec, which answers
 * pings and polls, completes the 001/002 handshake and forwards game codes to the form. A poll
 * thread and an on-demand ping thread each wait on a flag that InterpretaRec clears when the reply
 * arrives, and the loops stop on pcapcconectado and their own stop flags, which CierraPCaPC
 * raises.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Dragon {
	public class PCaPC {
		/// <summary>
		/// Each private delegate type below matches one handler method; the constructor builds one
		/// instance of each, and worker threads pass these to principal.Invoke to run the handlers
		/// through the form.
		/// </summary>
		private delegate void DelegadoConectado();
		private delegate void DelegadoDesConectado();
		private delegate void Delegadoacpcapc();
		private delegate void Delegadoaccltepcapc();
		private delegate void DelegadoseparaLineas(string s);
		private delegate void DelegadoRecibido(int c, string s);
		private delegate void DelegadoError(string s1, string s2);
		private delegate void DelegadoEnvPing();
		private delegate void DelegadoEnvPoll();
		private delegate void DelegadoPoll();
		private delegate void DelegadoLuzConectado();
		private delegate void DelegadoLuzIncierto();
		/// <summary>
		/// The form that receives every callback; its pcapcrecibido builder is the receive buffer
		/// that SeparaLineas appends to.
		/// </summary>
		public Form1 principal = null;
		/// <summary>
		/// Set true once a socket is connected and cleared on failure or close; both send methods
		/// return at once while it is false, and the reader, poll and ping loops stop when they see
		/// it false.
		/// </summary>
		public bool pcapcconectado = false;
		public int pcapcmodo = -1;      // 0 servidor, 1 cliente
		/// <summary>
		/// The IPv4 address chosen by LanzaServidor (local) or LanzaCliente (remote), read later by
		/// the listening or connecting thread.
		/// </summary>
		private IPAddress dirIP_PCaPC = null;
		public bool pcapcpartida = false;
		public bool pcapcreanudacion = false;
		public int pcapcbando = -1;
		/// <summary>
		/// Port parsed by ConvierteEnt32; it is 0 when the text was not a valid number.
		/// </summary>
		private int puerto;
		private Thread hiloServidorConexiones;

		private const string URL_DAMEIP = "https://ipinfo.io/ip";
		/// <summary>
		/// Most bytes taken from the stream in one read pass; a longer frame arrives over several
		/// passes and is joined again in SeparaLineas.
		/// </summary>
		private const int MAX_FPCAPC = 1024;
		/// <summary>
		/// A frame is INITRANS + three-digit code + optional body + FINTRANS; the start marker
		/// begins with ';' and the end marker ends with ';', so two frames in a row meet as
		/// "&lt;&lt;;;&gt;&gt;#".
		/// </summary>
		private const string INITRANS = ";>>#";
		private const string FINTRANS = "<<;";
		private const int L_INI = 4;
		private const int L_COD = 3;
		private const int L_FIN = 3;
		/// <summary>
		/// Header length, marker plus code: 4 + 3 = 7, so a body starts at index 7. L_MIN is 10,
		/// the length of a frame with no body such as ";&gt;&gt;#001&lt;&lt;;".
		/// </summary>
		private const int L_CET = L_INI + L_COD;
		private const int L_MIN = L_INI + L_COD + L_FIN;
		private const string SEPS = "|";
		/// <summary>
		/// The reader threads sleep this long between socket checks; FRECSONDEOTCPX2, 160 ms,
		/// bounds each Join on a reader thread.
		/// </summary>
		private const int FRECSONDEOTCP = 80;  // (ms)
		private const int FRECSONDEOTCPX2 = FRECSONDEOTCP * 2;

		//mensajes, servidor a cliente y cliente a servidor
		public const int CODINI = 1;
		public const int CODCFC = 2;
		public const int CODPINGENV = 100;
		public const int CODPINGRCV = 101;
		public const int CODPOLLENV = 110;
		public const int CODPOLLRCV = 111;
		public const int CODCCP = 120;
		public const int CODSPT = 200;   // pausar
		public const int CODRPT = 210;   // solicitud continuar
		public const int CODREA = 220;   // reanudar
		public const int CODFEN = 230;   // fin de la partida
		public const int CODBDO = 232;
		public const int CODCTT = 234;   // consolidar tiempo total
		public const int CODBJG = 240;   // barra juego
		public const int CODJUG = 250;
		public const int CODRJG = 260;
		public const int CODABD = 270;
		public const int CODLMJ = 280;
		public const int CODTXT = 300;
		public const int CODTPO = 400;   // consolidar tiempos de juego
		public const int CODBND = 410;
		public const int CODFIN = 999;

		/// <summary>
		/// Each string must be the three-digit, zero-padded form of the numeric code of the same
		/// name, because InterpretaRec parses exactly three characters after the start marker:
		/// "001" parses to 1, CODINI.
		/// </summary>
		public const string sCODINI = "001";
		public const string sCODCFC = "002";
		public const string sCODPINGENV = "100";
		public const string sCODPINGRCV = "101";
		public const string sCODPOLLENV = "110";
		public const string sCODPOLLRCV = "111";
		public const string sCODCCP = "120";
		public const string sCODSPT = "200";
		public const string sCODRPT = "210";
		public const string sCODREA = "220";
		public const string sCODFEN = "230";
		public const string sCODBDO = "232";
		public const string sCODCTT = "234";
		public const string sCODBJG = "240";
		public const string sCODJUG = "250";
		public const string sCODRJG = "260";
		public const string sCODABD = "270";
		public const string sCODLMJ = "280";
		public const string sCODTXT = "300";
		public const string sCODTPO = "400";
		public const string sCODBND = "410";
		public const string sCODFIN = "999";

		/// <summary>
		/// Lock shared by EnviaPCaPC and the buffer update in SeparaLineas.
		/// </summary>
		private readonly object sync = new object();
		private bool finHiloServidorConexiones = false;
		/// <summary>
		/// Listener for the server side; CierraPCaPC stops it, which makes a blocked AcceptSocket
		/// throw and so ends the accept loop.
		/// </summary>
		TcpListener esperaConexionesEntrantes = null;
		/// <summary>
		/// The latest accepted socket; the server stream is built over it with ownership, so
		/// closing that stream closes this socket too.
		/// </summary>
		private Socket conexionEntrante = null;
		private NetworkStream flujoConexionServidor = null;
		private bool finHiloServidor = false;
		private Thread hiloServidor = null;
		private TcpClient clienteCon = null;
		private NetworkStream flujoConexionCliente = null;
		private bool finHiloCliente = false;
		private Thread hiloCliente = null;
		/// <summary>
		/// Built once in the constructor and reused for every principal.Invoke call.
		/// </summary>
		private readonly Delegadoacpcapc deleacpcapc = null;
		private readonly Delegadoaccltepcapc deleaccltepcapc = null;
		private readonly DelegadoseparaLineas deleselin = null;
		private readonly DelegadoRecibido delerecibido = null;
		private readonly DelegadoError deleerror = null;
		private readonly DelegadoDesConectado deledesconectado = null;
		private readonly DelegadoConectado deleconectado = null;
		private readonly DelegadoLuzConectado deleluzconectado = null;
		private readonly DelegadoLuzIncierto deleluzincierto = null;

		// Los pings se usan para medir el tiempo en el paso de mensaje
		private const int FRECESPPING = 200;        // (ms)
		/// <summary>
		/// A ping wait gives up once its counter passes 5000 ms: with 200 ms steps that is the 26th
		/// step, 5200 ms, since 25 steps reach exactly 5000, which is not greater.
		/// </summary>
		private const int MAX_ESPPING = 5000;       // (ms)
		private bool salirping = false;
		/// <summary>
		/// Set by ProcedimientoPing after the ping is sent and cleared by InterpretaRec when code
		/// 101 arrives, which ends the wait.
		/// </summary>
		private bool esperaping = false;
		/// <summary>
		/// Tick count taken by LanzaPing and subtracted from the time of the reply to give the
		/// round trip.
		/// </summary>
		private long relojpcapcini;
		private Thread pingPCaPC = null;
		private readonly DelegadoEnvPing deleenvping = null;

		// Los poll se usan para poner un led con la confirmación de la conexión
		private const int FRECENVPOLL = 4000;       // cada 4 s envía un mensaje poll
		private const int FRECESPPOLL = 500;        // (ms)
		/// <summary>
		/// While a poll reply is awaited, each time the counter passes 5000 ms (11 steps of 500 ms,
		/// 5500 ms) AvisoPoll warns and the counter restarts; the wait itself goes on until a reply
		/// or a disconnect.
		/// </summary>
		private const int MAX_ESPPOLL = 5000;       // (ms)
		private bool salirpoll = false;
		/// <summary>
		/// Set after each poll is sent and cleared by InterpretaRec on code 111 or by CancelaPoll.
		/// </summary>
		private bool esperapoll = false;
		private Thread pollPCaPC = null;
		private readonly DelegadoPoll delepoll = null;
		private readonly DelegadoEnvPoll deleenvpoll = null;

		/// <summary>
		/// Leaves the link idle, mode -1 and not connected; no thread runs until ConectaPCaPC.
		/// </summary>
		public PCaPC(Form1 principal) {
			this.principal = principal;
			pcapcconectado = false;
			pcapcpartida = false;
			pcapcreanudacion = false;
			pcapcbando = -1;
			dirIP_PCaPC = null;
			pcapcmodo = -1;
			deleacpcapc = new Delegadoacpcapc(ActivaPCaPC);
			deleaccltepcapc = new Delegadoaccltepcapc(ActivaCltePCaPC);
			deleselin = new DelegadoseparaLineas(SeparaLineas);
			delerecibido = new DelegadoRecibido(MensajeRecibido);
			deleerror = new DelegadoError(MensajeError);
			deleconectado = new DelegadoConectado(Conectado);
			deledesconectado = new DelegadoDesConectado(DesConectado);
			deleluzconectado = new DelegadoLuzConectado(LuzConectado);
			deleluzincierto = new DelegadoLuzIncierto(LuzIncierto);
			deleenvping = new DelegadoEnvPing(EnvioPing);
			delepoll = new DelegadoPoll(AvisoPoll);
			deleenvpoll = new DelegadoEnvPoll(EnvioPoll);
		}

		/// <summary>
		/// Order matters: ping and poll threads are stopped before the farewell 999 frame is sent,
		/// then the stop flags are raised and the sockets closed, and the two 80 ms sleeps give the
		/// reader threads, which check their flags every 80 ms, time to see them before the form is
		/// told of the disconnection.
		/// </summary>
		public void CierraPCaPC() {
			CancelaPing();
			CancelaPoll();
			// The farewell is sent only while still connected; a failure while sending it is
			// swallowed here, and the send methods handle a failed 999 without a message.
			if (pcapcconectado) {
				try {
					// avisamos que adios
					principal.Suena(true, 1);       // desconectando
					EnviaPCaPC(sCODFIN);
				}
				catch {
				}
				pcapcconectado = false;
			}
			// Raising these flags ends the accept loop and both reader loops at their next check;
			// the client TcpClient itself is closed by ProcedimientoCliente when its loop ends.
			finHiloServidorConexiones = true;
			finHiloServidor = true;
			finHiloCliente = true;
			// cerramos todo
			if (conexionEntrante != null)
				conexionEntrante.Close();
			if (esperaConexionesEntrantes != null)
				esperaConexionesEntrantes.Stop();
			try {
				Thread.Sleep(FRECSONDEOTCP);
			}
			catch {
			}
			try {
				Thread.Sleep(FRECSONDEOTCP);
			}
			catch {
			}
			try {
				principal.Invoke(deledesconectado);     // avisamos al formulario
			}
			catch {
			}
		}

		/// <summary>
		/// Returns false and closes everything if the thread cannot be started. The port is set
		/// before LanzaServidor or LanzaCliente starts the thread that reads it.
		/// </summary>
		public bool ConectaPCaPC(bool servidor, string ipremota, string puerto) {
			try {
				if (servidor) {
					pcapcmodo = 0;
					// A fresh receive buffer, so no partial frame left from an earlier link is
					// joined to the new link's text.
					principal.pcapcrecibido = new StringBuilder();
					this.puerto = ConvierteEnt32(puerto);
					// For the server, success only means the listener thread started; binding the
					// port and waiting for a peer happen on that thread.
					if (LanzaServidor() == -1) {
						CierraPCaPC();
						return (false);
					}
					// The settings are handed to the form only after the thread has started.
					principal.pcpcapcservidor = servidor;
					principal.pcpcapcremota = ipremota;
					principal.pcpcapcpuerto = puerto;
				}
				else {
					pcapcmodo = 1;
					// Lets pending form messages run before the name lookup in LanzaCliente, which
					// blocks this thread.
					Application.DoEvents();
					principal.pcapcrecibido = new StringBuilder();
					this.puerto = ConvierteEnt32(puerto);
					// For the client, success means only that the address resolved and the
					// connecting thread started; a refused or failed connection is reported later
					// by IniciaCliente.
					if (LanzaCliente(ipremota) == -1) {
						CierraPCaPC();
						return (false);
					}
					principal.pcpcapcservidor = servidor;
					principal.pcpcapcremota = ipremota;
					principal.pcpcapcpuerto = puerto;
				}
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, "Conexion PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
				CierraPCaPC();
				return (false);
			}
			return (true);
		}

		// Primero el servidor de conexiones entrantes
		private int LanzaServidor() {
			dirIP_PCaPC = null;
			// Takes the first IPv4 address of this host, and the listener binds that address only;
			// with none, -1 makes ConectaPCaPC close and fail.
			IPAddress[] direcciones = Dns.GetHostAddresses(Dns.GetHostName());
			foreach (IPAddress direccion in direcciones) {
				if (direccion.AddressFamily.ToString() == "InterNetwork") {
					dirIP_PCaPC = direccion;
					break;
				}
			}
			if (dirIP_PCaPC == null) {
				return (-1);
			}
			else {
				// Cleared before the listener thread starts, so a CierraPCaPC at any later point stops it.
				finHiloServidorConexiones = false;
				hiloServidorConexiones = new Thread(new ThreadStart(IniciaServidorDeConexiones));
				hiloServidorConexiones.Start();
				return (0);
			}
		}

		// Si puede crear el servidor, esperará indefinidamente una conexión entrante
		private void IniciaServidorDeConexiones() {
			// Runs on its own thread. Before listening it tears down any earlier listener, ping,
			// poll and server or client reader, giving each reader up to 160 ms to stop.
			if (esperaConexionesEntrantes != null)
				esperaConexionesEntrantes.Stop();
			CancelaPing();
			CancelaPoll();
			if (flujoConexionServidor != null)
				flujoConexionServidor.Close();
			finHiloServidor = true;
			if (hiloServidor != null)
				hiloServidor.Join(FRECSONDEOTCPX2);
			finHiloCliente = true;
			if (flujoConexionCliente != null)
				flujoConexionCliente.Close();
			if (hiloCliente != null)
				hiloCliente.Join(FRECSONDEOTCPX2);
			esperaConexionesEntrantes = new TcpListener(dirIP_PCaPC, puerto);
			try {
				esperaConexionesEntrantes.Start();
			}
			catch (SocketException se) {
				MessageBox.Show(se.Message, "Servidor PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
				CierraPCaPC();
				return;
			}
			while (!finHiloServidorConexiones) {
				try {
					// Blocks until a peer connects; raising finHiloServidorConexiones alone does
					// not wake it, which is why CierraPCaPC also stops the listener.
					conexionEntrante = esperaConexionesEntrantes.AcceptSocket();
					if (finHiloServidorConexiones)
						break;
					// A new peer replaces the current one: ping, poll and the old reader are shut
					// down before the new socket is used.
					CancelaPing();
					CancelaPoll();
					if (flujoConexionServidor != null)
						flujoConexionServidor.Close();
					finHiloServidor = true;
					if (hiloServidor != null)
						hiloServidor.Join(FRECSONDEOTCPX2);
					if (flujoConexionCliente != null)
						flujoConexionCliente.Close();
					finHiloCliente = true;
					if (hiloCliente != null)
						hiloCliente.Join(FRECSONDEOTCPX2);
				}
				// 10004: Call to Accept/AcceptSocket/EndAccept/AcceptSocketAsync was blocked by a call to WSACancelBlockingCall
				// finHiloServidorConexiones = true; indica el fin
				catch (SocketException se) {
					// Once the stop flag is raised the exception is the expected result of
					// stopping the listener, so no message is shown.
					if (!finHiloServidorConexiones) {
						if (se.ErrorCode != 10004)
							MessageBox.Show(se.Message, "Servidor PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					break;
				}
				try {
					if (conexionEntrante.Connected) {
						if (finHiloServidorConexiones)
							return;
						finHiloServidor = true;
						if (hiloServidor != null) {
							hiloServidor.Join(FRECSONDEOTCPX2);
							hiloServidor = null;
						}
						if (flujoConexionServidor != null) {
							flujoConexionServidor.Dispose();
						}
						// ownsSocket is true: closing or disposing the stream also closes
						// conexionEntrante.
						flujoConexionServidor = new NetworkStream(conexionEntrante, true);
						// Cleared before the reader starts, or its loop would exit on its first
						// check.
						finHiloServidor = false;
						// ya se ha conectado
						pcapcconectado = true;
						// se prepara un hilo para atender la lectura
						hiloServidor = new Thread(new ThreadStart(ProcedimientoServidor));
						hiloServidor.Start();
						// ActivaPCaPC runs through the form: a sound, then the poll thread. The
						// handshake itself waits for the client's 001 frame.
						if (!finHiloServidorConexiones)
							principal.Invoke(deleacpcapc);
					}
				}
				catch (Exception e) {
					if (pcapcconectado) {
						pcapcconectado = false;
						MessageBox.Show(e.Message, "Inicio del servidor", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// Any other failure ends the accept loop; listening again needs a new
					// ConectaPCaPC.
					finHiloServidorConexiones = true;
					break;
				}
			}
			if (esperaConexionesEntrantes != null)
				esperaConexionesEntrantes.Stop();
		}

		/// <summary>
		/// Reader loop for the accepted socket. Every 80 ms it checks the stop flags and the
		/// socket, and when bytes are waiting it drains up to 1024 of them, decodes them as code
		/// page 1252 and passes the text to SeparaLineas; errors end the loop and are shown only
		/// while the link was meant to be up.
		/// </summary>
		private void ProcedimientoServidor() {
			int n;
			byte[] bytes = new byte[MAX_FPCAPC + 2];
			try {
				while (!finHiloServidor) {
					// Checked both before and after the sleep, so a close during the 80 ms wait
					// stops the loop without touching the socket.
					if (!pcapcconectado) finHiloServidor = true;
					if (finHiloServidor)
						break;
					try {
						Thread.Sleep(FRECSONDEOTCP);        // tiempo entre sondeos
						if (!pcapcconectado) finHiloServidor = true;
						if (finHiloServidor)
							break;
					}
					catch (Exception e) {
						if (!finHiloServidor && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					if (conexionEntrante == null || !conexionEntrante.Connected) {
						if (!finHiloServidor && pcapcconectado) {
							object[] p = { "Conexión perdida", "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					try {
						if (conexionEntrante.Available > 0) {
							// Bytes counted on the socket but not on its stream are treated as a
							// read error that ends the loop.
							if (!flujoConexionServidor.DataAvailable) {
								if (!finHiloServidor && pcapcconectado) {
									object[] p = { "Error leyendo datos", "Conexión PC a PC" };
									principal.Invoke(deleerror, p);
								}
								break;
							}
							if (!pcapcconectado) finHiloServidor = true;
							if (finHiloServidor)
								break;
							try {
								n = 0;
								// Reads until the stream is drained or the 1024-byte buffer is
								// full; anything left is taken on the next pass, 80 ms later.
								while (flujoConexionServidor.DataAvailable && n < MAX_FPCAPC) {
									n += flujoConexionServidor.Read(bytes, n, MAX_FPCAPC - n);
								}
								if (n > 0 && !finHiloServidor) {
									// Code page 1252 maps each byte to one character, so n bytes
									// give n characters.
									string s = Encoding.GetEncoding(1252).GetString(bytes, 0, n);
									object[] p = { s };
									// Invoke blocks this reader until SeparaLineas, and the
									// InterpretaRec calls it makes, have finished.
									principal.Invoke(deleselin, p);
								}
							}
							catch (Exception e) {
								if (!finHiloServidor && pcapcconectado) {
									object[] p = { e.Message, "Conexión PC a PC" };
									principal.Invoke(deleerror, p);
								}
								break;
							}
						}
					}
					catch (SocketException e) {
						if (!finHiloServidor && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					catch (Exception e) {
						if (!finHiloServidor && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
				}
			}
			catch (SocketException e) {
				if (!finHiloServidor && pcapcconectado) {
					object[] p = { e.Message, "Conexión PC a PC" };
					principal.Invoke(deleerror, p);
				}
			}
			catch (Exception e) {
				if (!finHiloServidor && pcapcconectado) {
					object[] p = { e.Message, "Conexión PC a PC" };
					principal.Invoke(deleerror, p);
				}
			}
			// Cleanup on every exit path: marks the link down, stops poll and ping, drops the
			// stream, which also closes the socket, and tells the form.
			pcapcconectado = false;
			finHiloServidor = true;
			CancelaPoll();
			CancelaPing();
			if (hiloServidor != null) {
				hiloServidor.Join(FRECSONDEOTCPX2);
				hiloServidor = null;
			}
			if (flujoConexionServidor != null) {
				flujoConexionServidor.Close();
				flujoConexionServidor.Dispose();
				flujoConexionServidor = null;
			}
			try {
				principal.Invoke(deledesconectado);     // avisamos al formulario
			}
			catch {
			}
		}

		// Para establecer conexión con el servidor indicado
		private int LanzaCliente(string ipremota) {
			dirIP_PCaPC = null;
			// ipremota may be a host name or an address in text; the first IPv4 result is used,
			// and with none the link is closed here and -1 returned.
			IPAddress[] direcciones = Dns.GetHostAddresses(ipremota);
			foreach (IPAddress direccion in direcciones) {
				if (direccion.AddressFamily.ToString() == "InterNetwork") {
					dirIP_PCaPC = direccion;
					break;
				}
			}
			if (dirIP_PCaPC == null) {
				CierraPCaPC();
				return (-1);
			}
			else {
				// lanzamos un procedimiento que atienda la salida/entrada
				Thread thatiendocliteasinc = new Thread(new ThreadStart(IniciaCliente));
				thatiendocliteasinc.Start();
				return (0);
			}
		}

		private void IniciaCliente() {
			try {
				// TcpClient connects at construction and throws if it cannot.
				clienteCon = new TcpClient(dirIP_PCaPC.ToString(), puerto);
				flujoConexionCliente = clienteCon.GetStream();
				// Flags are set before the reader starts so its first check does not end it.
				finHiloCliente = false;
				pcapcconectado = true;
				// se prepara un hilo para atender la lectura
				hiloCliente = new Thread(new ThreadStart(ProcedimientoCliente));
				hiloCliente.Start();
				// saludamos con la mano al jefe, indicando que estamos listos
				EnviaPCaPC(sCODINI);
				principal.Invoke(deleaccltepcapc);                   // avisamos al formulario
			}
			catch (Exception e) {
				// A connection that fails is shown too, unless CierraPCaPC has closed the link first.
				if (pcapcconectado || !finHiloCliente) {
					pcapcconectado = false;
					MessageBox.Show(e.Message, "PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
					CierraPCaPC();
				}
			}
		}

		/// <summary>
		/// Same polling reader as ProcedimientoServidor, for the client stream; when its loop ends
		/// it also closes the TcpClient.
		/// </summary>
		private void ProcedimientoCliente() {
			int n;
			byte[] bytes = new byte[MAX_FPCAPC + 2];
			try {
				while (!finHiloCliente) {
					if (!pcapcconectado) finHiloCliente = true;
					if (finHiloCliente)
						break;
					try {
						Thread.Sleep(FRECSONDEOTCP);    // tiempo entre sondeos
						if (!pcapcconectado) finHiloCliente = true;
						if (finHiloCliente)
							break;
					}
					catch (Exception e) {
						if (!finHiloCliente && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					if (clienteCon != null && !clienteCon.Connected) {
						if (!finHiloCliente && pcapcconectado) {
							object[] p = { "Conexión perdida", "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					try {
						if (clienteCon.Available > 0) {
							if (!flujoConexionCliente.DataAvailable) {
								if (!finHiloCliente && pcapcconectado) {
									object[] p = { "Error leyendo datos", "Conexión PC a PC" };
									principal.Invoke(deleerror, p);
								}
								finHiloCliente = true;
								break;
							}
							if (!pcapcconectado) finHiloCliente = true;
							if (finHiloCliente)
								break;
							try {
								n = 0;
								while (flujoConexionCliente.DataAvailable && n < MAX_FPCAPC) {
									n += flujoConexionCliente.Read(bytes, n, MAX_FPCAPC - n);
								}
								if (n > 0 && !finHiloCliente) {
									string s = Encoding.GetEncoding(1252).GetString(bytes, 0, n);
									object[] p = { s };
									principal.Invoke(deleselin, p);
								}
							}
							catch (Exception e) {
								if (!finHiloCliente && pcapcconectado) {
									object[] p = { e.Message, "Conexión PC a PC" };
									principal.Invoke(deleerror, p);
								}
								break;
							}
						}
					}
					catch (SocketException e) {
						if (!finHiloCliente && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
					catch (Exception e) {
						if (!finHiloCliente && pcapcconectado) {
							object[] p = { e.Message, "Conexión PC a PC" };
							principal.Invoke(deleerror, p);
						}
						break;
					}
				}
			}
			catch (SocketException e) {
				if (!finHiloCliente && pcapcconectado) {
					object[] p = { e.Message, "Conexión PC a PC" };
					principal.Invoke(deleerror, p);
				}
			}
			catch (Exception e) {
				if (!finHiloCliente && pcapcconectado) {
					object[] p = { e.Message, "Conexión PC a PC" };
					principal.Invoke(deleerror, p);
				}
			}
			pcapcconectado = false;
			finHiloCliente = true;
			CancelaPoll();
			CancelaPing();
			if (hiloCliente != null) {
				hiloCliente.Join(FRECSONDEOTCPX2);
				hiloCliente = null;
			}
			if (flujoConexionCliente != null) {
				flujoConexionCliente.Close();
				flujoConexionCliente.Dispose();
				flujoConexionCliente = null;
			}
			if (clienteCon != null) {
				clienteCon.Close();
				clienteCon = null;
			}
			try {
				principal.Invoke(deledesconectado);     // avisamos al formulario
			}
			catch {
			}
		}

		/// <summary>
		/// Runs through the form from ActivaPCaPC once a link is up.
		/// </summary>
		private void ActivaPoll() {
			salirpoll = false;
			pollPCaPC = new Thread(new ThreadStart(ProcedimientoPoll));
			pollPCaPC.Start();
		}

		/// <summary>
		/// Waits up to 4500 ms, the poll interval plus one wait step, for the poll thread to notice
		/// salirpoll.
		/// </summary>
		private void CancelaPoll() {
			salirpoll = true;
			esperapoll = false;
			if (pollPCaPC != null) {
				pollPCaPC.Join(FRECENVPOLL + FRECESPPOLL);
				pollPCaPC = null;
			}
		}

		/// <summary>
		/// Loop: sleep 4 s, send 110 through the form, then wait in 500 ms steps until
		/// InterpretaRec clears esperapoll on 111. The connection flag is checked around each
		/// sleep, and a lost link shows "Sin conexión" and ends the thread.
		/// </summary>
		private void ProcedimientoPoll() {
			int cuentaLapso;
			while (!salirpoll) {
				if (!pcapcconectado) {
					object[] p = { "Sin conexión", "PC a PC Poll" };
					principal.Invoke(deleerror, p);
					salirpoll = true;
					break;
				}
				try {
					try {
						Thread.Sleep(FRECENVPOLL);       // tiempo entre mensajes poll
					}
					catch {
					}
					if (!pcapcconectado) {
						object[] p = { "Sin conexión", "PC a PC Poll" };
						principal.Invoke(deleerror, p);
						salirpoll = true;
					}
					if (salirpoll)
						break;
					// The poll is sent through the form, so EnviaPCaPC runs there and not on this
					// thread.
					principal.Invoke(deleenvpoll);
					esperapoll = true;
					cuentaLapso = 0;
					while (esperapoll) {
						if (!pcapcconectado) {
							object[] p = { "Sin conexión", "PC a PC Poll" };
							principal.Invoke(deleerror, p);
							esperapoll = false;
							salirpoll = true;
						}
						if (!esperapoll)
							break;
						try {
							Thread.Sleep(FRECESPPOLL);   // para el sondeo que se va a hacer
						}
						catch {
						}
						cuentaLapso += FRECESPPOLL;
						if (!pcapcconectado) {
								object[] p = { "Sin conexión", "PC a PC Poll" };
								principal.Invoke(deleerror, p);
								esperapoll = false;
								salirpoll = true;
						}
						if (!esperapoll)
							break;
						// No reply after more than 5000 ms: warn with a sound and the yellow
						// light, then keep waiting; a late 111 still clears esperapoll and sets
						// the green light.
						if (cuentaLapso > MAX_ESPPOLL) {
							if (salirpoll) {
								esperapoll = false;
								break;
							}
							principal.Invoke(delepoll); // ponemos el led a 0
							cuentaLapso = 0;
						}
					}
				}
				catch (Exception e) {
					// The exception is shown only if the link was still up and no stop had been
					// asked for.
					if (pcapcconectado && !salirpoll) {
						object[] p = { e.Message, "PC a PC Poll" };
						try {
							principal.Invoke(deleerror, p);
						}
						catch {
						}
					}
					salirpoll = true;
					esperapoll = false;
					break;
				}
			}
		}

		// Cuando el servidor realmente sólo se usa para ver si hay conexión y el tiempo de respuesta
		// Se lanza un ping que pinta el led verde a 0 y calcula el tiempo
		// Cuando llegue la respuesta el led se pondrá a 1
		// Si se supera el tiempo de espera el ping acaba
		// Solo podrá haber un hilo de espera
		public void LanzaPing() {
			// The yellow light is set through the form before the wait thread starts; the clock is
			// read after Start, and the ping itself is sent from the new thread.
			principal.Invoke(deleluzincierto);
			salirping = false;
			pingPCaPC = new Thread(new ThreadStart(ProcedimientoPing));
			pingPCaPC.Start();
			relojpcapcini = DateTime.Now.Ticks;
		}

		private void CancelaPing() {
			salirping = true;
			esperaping = false;
			if (pingPCaPC != null) {
				// Waits up to two ping wait steps, 400 ms.
				pingPCaPC.Join(FRECESPPING * 2);
				pingPCaPC = null;
			}
		}

		/// <summary>
		/// Sends 100 through the form, then waits in 200 ms steps until InterpretaRec clears
		/// esperaping on 101, salirping is raised or the link drops. On timeout it shows an error
		/// and returns without raising salirping.
		/// </summary>
		private void ProcedimientoPing() {
			int cuentaLapso;
			if (!pcapcconectado || salirping)
				return;
			try {
				principal.Invoke(deleenvping);
				esperaping = true;
				cuentaLapso = 0;
				while (!salirping && esperaping) {
					if (!pcapcconectado) {
						object[] p = { "Sin conexión", "PC a PC Ping" };
						principal.Invoke(deleerror, p);
						salirping = true;
					}
					if (salirping) {
						esperaping = false;
						break;
					}
					try {
						Thread.Sleep(FRECESPPING);
					}
					catch {
					}
					if (!pcapcconectado) {
						object[] p = { "Sin conexión", "PC a PC Ping" };
						principal.Invoke(deleerror, p);
						salirping = true;
					}
					if (salirping) {
						esperaping = false;
						break;
					}
					cuentaLapso += FRECESPPING;
					if (cuentaLapso > MAX_ESPPING) {
						object[] p = { "Superado el tiempo de espera", "PC a PC Ping" };
						principal.Invoke(deleerror, p);
						esperaping = false;
						return;
					}
					if (!pcapcconectado) {
						object[] p = { "Sin conexión", "PC a PC Ping" };
						principal.Invoke(deleerror, p);
						salirping = true;
					}
				}
			}
			catch (Exception e) {
				if (pcapcconectado && !salirping) {
					object[] p = { e.Message, "PC a PC Ping" };
					try {
						principal.Invoke(deleerror, p);
					}
					catch {
					}
				}
				salirping = true;
				esperaping = false;
			}
		}

		// ---------------------- delegados -------------------
		// El cliente ha indicado que ha encontrado el servidor y está preparado
		private void ActivaCltePCaPC() {
			// Client side of the start: a fresh buffer, the form told it is connecting, then the
			// same sound and poll start as the server.
			principal.pcapcrecibido = new StringBuilder();
			principal.PCaPCConectando();
			ActivaPCaPC();
		}

		// Ambos están activos para intercambiar datos
		private void ActivaPCaPC() {
			// A sound first, then the 4 s poll thread starts.
			principal.Suena(false, 1);
			ActivaPoll();
		}

		// se puede habilitear parte de la interfaz
		private void Conectado() {
			principal.PCaPCConectado();
		}
		// al mínimo la interfaz
		private void DesConectado() {
			principal.PCaPCDesConectado();
		}

		// pone los leds a amarillo
		private void LuzIncierto() {
			principal.PCaPCLuzIncierto();
		}

		// pone un led a verde
		private void LuzConectado() {
			principal.PCaPCLuzConectado();
		}

		private void MensajeError(string s1, string s2) {
			MessageBox.Show(s1, s2, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void MensajeRecibido(int c, string s) {
			principal.PCaPCMensajeRecibido(c, s);
		}

		/// <summary>
		/// Runs through the form. Appends the chunk to the shared buffer and goes on only when the
		/// whole text ends with "&lt;&lt;;"; the buffer is then emptied, so a chunk that ends
		/// mid-frame waits for the next one.
		/// </summary>
		private void SeparaLineas(string parcial) {
			if (parcial.Length == 0)
				return;
			string linea;
			lock (sync) {
				principal.pcapcrecibido.Append(parcial);
				linea = principal.pcapcrecibido.ToString();
				if (linea.EndsWith(FINTRANS))
					principal.pcapcrecibido = new StringBuilder();
			}
			// Text shorter than the 10-character minimum frame is also left alone.
			if (linea.Length < L_MIN || !linea.EndsWith(FINTRANS))
				return;
			// Pueden venir varias y hay que separarlas
			string parcialmensaje;
			// Starts at 1 so the ';' that opens the first frame is not taken as a boundary.
			int posIniTransCorr = 1;
			int posIniTransAnt = 0;
			int ultPos = linea.Length;
			try {
				while (true) {
					// For ";>>#100<<;;>>#101<<;" (20 characters) the search finds ';' at 9, not
					// followed by ">>#", then ';' at 10, which is; the first message is linea[0,
					// 7) = ";>>#100", the 3-character end marker before index 10 being cut off.
					posIniTransCorr = linea.IndexOf(";", posIniTransCorr);
					if (posIniTransCorr == -1) break;
					// A ';' too near the end to hold a start marker and code cannot begin a frame,
					// so the scan stops.
					if (posIniTransCorr + L_CET > ultPos) break;
					if (linea.Substring(posIniTransCorr + 1, L_INI - 1).Equals(INITRANS.Substring(1, L_INI - 1))) {
						// Text before the first start found is passed too; InterpretaRec ignores
						// any piece that does not begin with the start marker.
						parcialmensaje = linea.Substring(posIniTransAnt, posIniTransCorr - L_FIN - posIniTransAnt);
						InterpretaRec(parcialmensaje);
						// The next message runs from here; adding 4 moves the search past ";>>#".
						posIniTransAnt = posIniTransCorr;
						posIniTransCorr += L_INI;		// nos saltamos el inicio de transmisión
					}
					else {
						posIniTransCorr++;
					}
				}
				// The last message, from the last start to just before the final "<<;": in the
				// example, linea[10, 17) = ";>>#101".
				if (posIniTransAnt < ultPos - L_FIN) {
					parcialmensaje = linea.Substring(posIniTransAnt, ultPos - L_FIN - posIniTransAnt);
					InterpretaRec(parcialmensaje);
				}
			}
			catch (Exception e) {
				MessageBox.Show(e.Message, "Separa mensajes", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
		}

		/// <summary>
		/// Called when a poll reply is overdue: a sound and the yellow light.
		/// </summary>
		private void AvisoPoll() {
			principal.Suena(false, 0);
			principal.PCaPCLuzIncierto();
		}

		private void EnvioPoll() {
			EnviaPCaPC(sCODPOLLENV);
		}

		private void EnvioPing() {
			EnviaPCaPC(sCODPINGENV);
		}

		/// <summary>
		/// Wraps the code, and any body, in the markers and writes it under the lock, so frames
		/// sent from different threads do not interleave; pcapcmodo 0 picks the server stream, any
		/// other value the client one.
		/// </summary>
		public void EnviaPCaPC(string s) {
			lock (sync) {
				string t = INITRANS + s + FINTRANS;
				if (pcapcmodo == 0) {    // servidor
					ServidorEnviar(t);
				}
				else {                 // cliente
					ClienteEnviar(t);
				}
			}
		}

		private void ServidorEnviar(string s) {
			if (!pcapcconectado)
				return;
			try {
				// With code page 1252 the byte count equals s.Length.
				flujoConexionServidor.Write(Encoding.GetEncoding(1252).GetBytes(s), 0, s.Length);
			}
			catch (SocketException e) {
				// A failed 999, 110 or 100 send marks the link down with no message, letting the
				// reader loop end and clean up; other failures are shown and close the link.
				int c = CodigoMensaje(s);
				if (c == CODFIN || c == CODPOLLENV || c == CODPINGENV) {
					pcapcconectado = false;
					finHiloServidor = true;
					return;
				}
				if (pcapcconectado) {
					MessageBox.Show(e.Message, "Servidor enviando", MessageBoxButtons.OK, MessageBoxIcon.Error);
					CierraPCaPC();
				}
			}
			catch (Exception e) {
				int c = CodigoMensaje(s);
				if (c == CODFIN || c == CODPOLLENV || c == CODPINGENV) {
					pcapcconectado = false;
					finHiloServidor = true;
					return;
				}
				if (pcapcconectado) {
					MessageBox.Show(e.Message, "Servidor enviando", MessageBoxButtons.OK, MessageBoxIcon.Error);
					CierraPCaPC();
				}
			}
		}

		private void ClienteEnviar(string s) {
			if (!pcapcconectado)
				return;
			try {
				flujoConexionCliente.Write(Encoding.GetEncoding(1252).GetBytes(s), 0, s.Length);
			}
			catch (SocketException e) {
				int c = CodigoMensaje(s);
				if (c == CODFIN || c == CODPOLLENV || c == CODPINGENV) {
					pcapcconectado = false;
					finHiloCliente = true;
					return;
				}
				if (pcapcconectado) {
					// The client clears the flags before the message box, so its reader loop can
					// start closing while the box is shown.
					pcapcconectado = false;
					finHiloCliente = true;
					MessageBox.Show(e.Message, "Cliente enviando", MessageBoxButtons.OK, MessageBoxIcon.Error);
					CierraPCaPC();
				}
			}
			catch (Exception e) {
				int c = CodigoMensaje(s);
				if (c == CODFIN || c == CODPOLLENV || c == CODPINGENV) {
					pcapcconectado = false;
					finHiloCliente = true;
					return;
				}
				if (pcapcconectado) {
					pcapcconectado = false;
					finHiloCliente = true;
					MessageBox.Show(e.Message, "Cliente enviando", MessageBoxButtons.OK, MessageBoxIcon.Error);
					CierraPCaPC();
				}
			}
		}

		/// <summary>
		/// Runs through the form for each split message. Rejects anything not starting with the
		/// start marker or shorter than 7 characters, expands "$#dddd#$" escapes, reads the
		/// three-digit code and acts on it; codes not listed are ignored.
		/// </summary>
		private void InterpretaRec(string s) {
			if (!pcapcconectado)
				return;
			int ultPos = s.Length;
			if (!s.StartsWith(INITRANS) || ultPos < L_CET)
				return;
			// A malformed escape throws here, outside the try below; SeparaLineas catches it,
			// shows it and drops the rest of that batch.
			if (s.IndexOf("$#") != -1)
				s = ExpandeMensajes(s);
			int codigo;
			try {
				codigo = Convert.ToInt32(s.Substring(L_INI, L_COD));
			}
			catch (FormatException e) {
				object[] p = { e.Message, "Interpretar código mensaje" };
				principal.Invoke(deleerror, p);
				return;
			}
			object[] q;
			switch (codigo) {
				// Ping and poll requests are answered at once with 101 and 111.
				case CODPINGENV:
					EnviaPCaPC(sCODPINGRCV);
					break;
				case CODPOLLENV:
					EnviaPCaPC(sCODPOLLRCV);
						break;
				case CODPINGRCV:
					esperaping = false;
					// Ticks are 100 ns units: a difference of 2,500,000 ticks gives 250 ms, passed
					// as text with code 101.
					long tms = (long)(new TimeSpan(DateTime.Now.Ticks - relojpcapcini)).TotalMilliseconds;
					q = new object[] { codigo, tms.ToString() };
					principal.Invoke(delerecibido, q);
					principal.Invoke(deleluzconectado);
					break;
				case CODPOLLRCV:
					esperapoll = false;
					principal.Invoke(deleluzconectado);
					break;
				// Server side of the handshake: the client's 001 marks the form connected, is
				// answered with 002 and is reported with code 1.
				case CODINI:
					principal.Invoke(deleconectado);
					EnviaPCaPC(sCODCFC);
					q = new object[] { codigo, string.Empty };
					principal.Invoke(delerecibido, q);
					break;
				case CODCFC:
					principal.Invoke(deleconectado);
					q = new object[] { codigo, string.Empty };
					principal.Invoke(delerecibido, q);
					break;
				case CODCCP:
				case CODREA:
				case CODABD:
					q = new object[] { codigo, string.Empty };
					principal.Invoke(delerecibido, q);
					break;
				case CODSPT:
				case CODRPT:
				case CODFEN:
				case CODBDO:
				case CODCTT:
				case CODBJG:
				case CODJUG:
				case CODRJG:
				case CODLMJ:
				case CODTXT:
				case CODTPO:
				case CODBND:
					// The body is everything after the 7-character header: ";>>#300hola" gives
					// code 300 and body "hola".
					q = new object[] { codigo, s.Substring(L_CET) };
					principal.Invoke(delerecibido, q);
					break;
				// CierraPCaPC still sends a 999 of its own while pcapcconectado is true; if the
				// peer has already gone, that send fails without a message.
				case CODFIN:
					// The other side said goodbye: the link is closed on this side too.
					CierraPCaPC();
					break;
			}
		}

		/// <summary>
		/// Replaces each "$#dddd#$" with the character of that decimal code: "$#0059#$" becomes
		/// ";". A "$#" not followed by that pattern is copied as it is. A non-numeric field throws.
		/// </summary>
		private string ExpandeMensajes(string s) {
			int ultPos = s.Length;
			int posIni;
			int desde = 0;
			StringBuilder exp = new StringBuilder();
			while (true) {
				posIni = s.IndexOf("$#", desde);
				if (posIni == -1) break;
				// The 8-character form needs index posIni + 7 in range: in "x$#0059#$", with
				// posIni 1, index 7 must be '#' and index 8 '$'.
				if (ultPos > posIni + 7 && s[posIni + 6] == '#' && s[posIni + 7] == '$') {
					exp.Append(s.Substring(desde, posIni - desde));
					int caracter = Convert.ToInt32(s.Substring(posIni + 2, 4));
					exp.Append((char)caracter);
					// Moves past all 8 characters of the escape.
					desde = posIni + 8;
				}
				else {
					// Copies up to and including "$#" and resumes after it, so a later "$#" is
					// still checked.
					exp.Append(s.Substring(desde, posIni - desde + 2));
					desde = posIni + 2;
				}
			}
			// Appends whatever follows the last "$#" handled.
			if (desde < ultPos) {
				return (exp.Append(s.Substring(desde)).ToString());
			} else {
				return (exp.ToString());
			}
		}

		/// <summary>
		/// Returns the code of a framed string, or -1 when the start marker is missing or the code
		/// is not numeric; only the send-failure handlers use it.
		/// </summary>
		private int CodigoMensaje(string s) {
			int ultPos = s.Length;
			int codeppal;
			if (s.StartsWith(INITRANS) && ultPos >= L_CET) {
				try {
					codeppal = Convert.ToInt32(s.Substring(L_INI, L_COD));
				}
				catch {
					return -1;
				}
				return codeppal;
			}
			return -1;
		}

		/// <summary>
		/// Returns the text body of the lookup service as it is, or "NA" on any failure. The
		/// service is the appSettings key URL_DAMEIP of the configuration, else the public one.
		/// </summary>
		public string IpExterna() {
			string pmasip = "NA";
			// The client is disposed after both the success and the failure path.
			WebClient wc = new WebClient();
			try {
				pmasip = Encoding.GetEncoding(1252).GetString(wc.DownloadData(System.Configuration.ConfigurationManager.AppSettings["URL_DAMEIP"] ?? URL_DAMEIP));
			}
			catch {
				pmasip = "NA";
			}
			if (wc != null) {
				wc.Dispose();
				wc = null;
			}
			return (pmasip);
		}

		/// <summary>
		/// Returns 0 after a message box on non-numeric or out-of-range text, and the caller goes
		/// on with port 0; null text converts to 0 with no message.
		/// </summary>
		private int ConvierteEnt32(string s) {
			try {
				return (Convert.ToInt32(s));
			}
			catch (FormatException e) {
				MessageBox.Show(e.Message + ". " + s);
				return (0);
			}
			catch (Exception e) {
				MessageBox.Show("!! " + e.Message + ". " + s);
				return (0);
			}
		}
	}
}
