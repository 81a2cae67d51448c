/*
 * Keeps one chess game's PGN tags, the program's settings and an optional PC-to-PC link in a main
 * window, together with the small modal dialogs that edit them. The dialogs get a reference to the
 * main window and write their results straight into its public fields. After a dialog closes, the
 * caller reads a cancel flag that the dialog's FormClosing handler set, and decides whether to go
 * on. Settings are stored as name=value lines in a file under the application-data folder: they
 * are read once at start-up and rewritten whenever they change. Sending by mail runs the account
 * dialog, then the comment dialog, then sends the PGN text and, if asked, saves it to the
 * favourite folder.
 */
using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Dragon
{
    /// <summary>
    /// Main window: holds the current game, the settings that the dialogs read and write, and the
    /// PC-to-PC link. Every dialog of the program gets it as principal.
    /// </summary>
    public class Form1 : Form
    {
        /* Piezas: 0 y 1 escaques; 2 a 7 rey, dama, torre, alfil, caballo y peón blancos; 8 a 13 los negros; 16 y 17 dragones */
        public ImageList piezas;
        /* Código de pieza + 8 -> imagen de piezas */
        public int[] indicepieza = { 8, 8, 9, 10, 17, 11, 12, 13, 0, 7, 6, 5, 16, 4, 3, 2, 2 };
        /// <summary>
        /// Signed piece code written by Form2: positive when turno is 0 (White), negative
        /// otherwise. Its magnitude matches the nombres table in Coronarpeon_Click (2 caballo up to
        /// 6 dama).
        /// </summary>
        public int piezacoronada;
        /// <summary>
        /// Loaded from the configuration and toggled from the menu. When false, Form3 hides the
        /// favourite-folder and save-after-mail controls.
        /// </summary>
        public bool AVANZADO = false;

        /* Configuración */
        public string senda_favorita = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar;
        public bool salvartrasemail = false;
        public string mi_email = String.Empty;
        public string mi_servidor = String.Empty;
        public bool mi_ssl = true;
        /// <summary>
        /// Default used only when the configuration has no mi_puerto line. An unparsable line turns
        /// it into 0, because TryParse writes 0 on failure.
        /// </summary>
        public int mi_puerto = 587;
        public string mi_usuario = String.Empty;
        public string mi_clave = String.Empty;
        /// <summary>
        /// Records whether the password is in the configuration file, so that saves which don't ask
        /// again (Modoavanzado_Click) keep the same choice.
        /// </summary>
        bool guardar_clave = false;

        /* Resultados de los diálogos de correo */
        public bool frmdatosemail_cancelar;
        public string mi_comentario = String.Empty;
        /// <summary>
        /// Same role for Form4: read right after the comment dialog, and true stops the mail send.
        /// </summary>
        public bool mi_comentario_cancelar;

        /* Etiquetas de la partida actual */
        public string eti_guid, eti_event, eti_site, eti_white, eti_black, eti_white_email, eti_black_email, eti_fen;
        /// <summary>
        /// Set to true after the PGN is saved following a mail; NuevaPartida does not reset it.
        /// </summary>
        public bool ult_fichero_salvado;

        /* PC a PC */
        public PCaPC pcapc = null;
        public System.Text.StringBuilder pcapcrecibido = new System.Text.StringBuilder();
        /// <summary>
        /// Last connection values, passed to the connection dialog as its starting values.
        /// </summary>
        public bool pcpcapcservidor = false;
        public string pcpcapcremota = String.Empty;
        public string pcpcapcpuerto = String.Empty;

        private MenuStrip menu;
        private ToolStripMenuItem menupartida;
        private ToolStripMenuItem nuevapartida;
        private ToolStripMenuItem datospartida;
        private ToolStripMenuItem coronarpeon;
        private ToolStripMenuItem enviarcorreo;
        private ToolStripMenuItem menuopciones;
        private ToolStripMenuItem modoavanzado;
        private ToolStripMenuItem preferencias;
        private ToolStripMenuItem menupcapc;
        private ToolStripMenuItem conectar;
        private ToolStripMenuItem desconectar;
        private ToolStripMenuItem ping;
        private TextBox partida;
        private Label estado;
        private Label luz;
        private ListBox registro;
        private TextBox mensaje;
        private Button enviar;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for modal dialogs such as
        /// FolderBrowserDialog.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1());
        }

        /// <summary>
        /// Order matters: InitializeComponent creates the image list the loop fills, LeeCFG must
        /// run before AVANZADO is shown in the menu, and NuevaPartida needs the partida text box.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // The art is missing: each image is a flat colour with nothing drawn on it. 0 and 1
            // are the squares, 2 to 7 and 16 White's pieces, 8 to 13 and 17 Black's; 14 and 15 unused.
            for (int i = 0; i < 18; i++)
            {
                Bitmap imagen = new Bitmap(48, 48);
                using (Graphics g = Graphics.FromImage(imagen))
                    g.Clear(i == 0 ? Color.Beige : i == 1 ? Color.Peru : (i < 8 || i == 16) ? Color.White : (i < 14 || i == 17) ? Color.Black : Color.Gray);
                // Images are added in loop order, so image number i is the one built for index i.
                piezas.Images.Add(imagen);
            }
            LeeCFG();
            modoavanzado.Checked = AVANZADO;
            NuevaPartida();
        }

        /* ====================== Partida ====================== */

        /* Muestra un diálogo modal */
        private void Dialogo(Form dialogo)
        {
            // ShowDialog blocks until the dialog closes, so its results are already in this form's
            // fields when this returns.
            dialogo.ShowDialog(this);
            // Under Mono, a dialog that closes itself with Dispose leaves its owner disabled.
            Enabled = true;
        }

        private void NuevaPartida()
        {
            // A new GUID for each game. It becomes the PGN GUID tag and the file name used when
            // the game is saved after mailing.
            eti_guid = Guid.NewGuid().ToString();
            eti_event = eti_site = eti_white = eti_black = eti_white_email = eti_black_email = eti_fen = String.Empty;
            MuestraPartida();
        }

        /* Texto PGN de la partida actual: sus etiquetas y el resultado */
        public string TextoPGN()
        {
            // Tags come in a fixed order, each tag value placed between the quotes as it is; with
            // empty tags the Event line reads [Event ""].
            string pgn = "[Event \"" + eti_event + "\"]\r\n[Site \"" + eti_site + "\"]\r\n[White \"" + eti_white + "\"]\r\n[Black \"" + eti_black + "\"]\r\n"
                + "[WhiteEmail \"" + eti_white_email + "\"]\r\n[BlackEmail \"" + eti_black_email + "\"]\r\n[GUID \"" + eti_guid + "\"]\r\n";
            // SetUp and FEN are written only for a game that starts from a set position.
            if (eti_fen.Length > 0)
                pgn += "[SetUp \"1\"]\r\n[FEN \"" + eti_fen + "\"]\r\n";
            // The blank line followed by "*" ends the tag section with an open result and no
            // moves.
            return pgn + "\r\n*\r\n";
        }

        private void MuestraPartida()
        {
            partida.Text = TextoPGN();
        }

        private void DatosPartida(bool con_posicion)
        {
            // con_posicion is true only for a new game, so the starting position is asked for only
            // then.
            Form5 datos = new Form5 { principal = this, con_posicion = con_posicion };
            Dialogo(datos);
            MuestraPartida();
        }

        private void Nuevapartida_Click(object sender, EventArgs e)
        {
            NuevaPartida();
            // The tags are cleared and a new GUID is made before the dialog opens, so the dialog
            // starts from an empty game.
            DatosPartida(true);
        }

        private void Datospartida_Click(object sender, EventArgs e)
        {
            DatosPartida(false);
        }

        /// <summary>
        /// FEN of a board indexed [column, row], row 0 being White's first rank. enroques: 1 K,
        /// 2 Q, 4 k, 8 q. alpaso: 0 for none, else the square numbered file + rank * 8.
        /// </summary>
        public string CodificaFEN(int[,] tablero, int turno, int enroques, int alpaso, int numjug)
        {
            System.Text.StringBuilder fen = new System.Text.StringBuilder();
            // FEN lists the eighth rank first, so rows run from 7 down to 0.
            for (int fila = 7; fila >= 0; fila--)
            {
                int vacias = 0;
                for (int columna = 0; columna < 8; columna++)
                {
                    int p = tablero[columna, fila];
                    // Empty squares are counted and written as one digit before the next piece or
                    // at the end of the row; for example, a king alone on column 4 gives "4K3".
                    if (p == 0)
                    {
                        vacias++;
                        continue;
                    }
                    if (vacias > 0) fen.Append(vacias);
                    vacias = 0;
                    // Magnitudes 1 to 8 index this string, and the sign picks upper or lower case:
                    // -5 gives 'R' lowered to 'r', 4 gives 'D'. Any magnitude above 8 throws
                    // IndexOutOfRangeException.
                    char letra = " PNBDRQKK"[Math.Abs(p)];
                    fen.Append(p > 0 ? letra : Char.ToLower(letra));
                }
                if (vacias > 0) fen.Append(vacias);
                // The slash goes between rows and is not written after the last row.
                if (fila > 0) fen.Append('/');
            }
            // 0 means White to move; any other value gives Black.
            fen.Append(turno == 0 ? " w " : " b ");
            // Bit flags in K, Q, k, q order: enroques 5 (1 + 4) gives "Kk", and 0 gives "-".
            string enr = ((enroques & 1) != 0 ? "K" : "") + ((enroques & 2) != 0 ? "Q" : "") + ((enroques & 4) != 0 ? "k" : "") + ((enroques & 8) != 0 ? "q" : "");
            fen.Append(enr.Length > 0 ? enr : "-");
            // The square number splits into file and rank: alpaso 20 gives 'a' + 4 = 'e' and 20 /
            // 8 + 1 = 3, so " e3".
            fen.Append(alpaso == 0 ? " -" : " " + (char)('a' + alpaso % 8) + (alpaso / 8 + 1));
            // The halfmove clock is always written as 0; numjug fills the move-number field.
            return fen.Append(" 0 ").Append(numjug).ToString();
        }

        public static bool EmailCorrecto(string direccion, string titulo)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(direccion, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                return true;
            MessageBox.Show("La dirección de correo " + direccion + " no es correcta", titulo, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        private void Coronarpeon_Click(object sender, EventArgs e)
        {
            // The side to move is read from the FEN's " b " field; an empty FEN means White.
            Form2 coronar = new Form2 { principal = this, turno = eti_fen.Contains(" b ") ? 1 : 0 };
            // Form2 uses manual start position, so it is centred over this window here.
            coronar.Location = new Point(Left + (Width - coronar.Width) / 2, Top + (Height - coronar.Height) / 2);
            Dialogo(coronar);
            // Indices match the magnitudes Form2 writes. The sign picks the colour, so 0 would
            // print an empty name with "(negras)".
            string[] nombres = { "", "peón", "caballo", "alfil", "dragón", "torre", "dama" };
            estado.Text = "Pieza coronada: " + nombres[Math.Abs(piezacoronada)] + (piezacoronada > 0 ? " (blancas)" : " (negras)");
        }

        /* ====================== Configuración ====================== */

        private static string FicheroCFG()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dragon"), "Dragon.cfg");
        }

        /// <summary>
        /// Writes the configuration as name=value lines; the password only when clave is true.
        /// </summary>
        public void SalvaCFG(bool clave)
        {
            // Remembered so that later saves which don't ask keep storing, or leaving out, the
            // password the same way.
            guardar_clave = clave;
            // CreateDirectory does nothing when the folder already exists, so the first save also
            // works.
            Directory.CreateDirectory(Path.GetDirectoryName(FicheroCFG()));
            // Booleans are written with ToString as "True" or "False", which is the exact text
            // LeeCFG compares with. When clave is false the mi_clave line is left out completely.
            File.WriteAllText(FicheroCFG(), "AVANZADO=" + AVANZADO + "\nsenda_favorita=" + senda_favorita + "\nsalvartrasemail=" + salvartrasemail
                + "\nmi_email=" + mi_email + "\nmi_servidor=" + mi_servidor + "\nmi_ssl=" + mi_ssl + "\nmi_puerto=" + mi_puerto
                + "\nmi_usuario=" + mi_usuario + (clave ? "\nmi_clave=" + mi_clave : "") + "\n");
        }

        private void LeeCFG()
        {
            // With no file, every setting keeps its field default.
            if (!File.Exists(FicheroCFG()))
                return;
            foreach (string linea in File.ReadAllLines(FicheroCFG()))
            {
                // Only the first '=' splits the line, so values may contain '='. Lines without one
                // are skipped, unknown names are ignored, and a repeated name keeps its last
                // value.
                int igual = linea.IndexOf('=');
                if (igual < 0)
                    continue;
                string valor = linea.Substring(igual + 1);
                switch (linea.Substring(0, igual))
                {
                    // Any text other than exactly "True" reads as false.
                    case "AVANZADO": AVANZADO = valor == "True"; break;
                    case "senda_favorita": senda_favorita = valor; break;
                    case "salvartrasemail": salvartrasemail = valor == "True"; break;
                    case "mi_email": mi_email = valor; break;
                    case "mi_servidor": mi_servidor = valor; break;
                    case "mi_ssl": mi_ssl = valor == "True"; break;
                    case "mi_puerto": int.TryParse(valor, out mi_puerto); break;
                    case "mi_usuario": mi_usuario = valor; break;
                    // A stored password also means the user chose to keep it, so guardar_clave
                    // becomes true.
                    case "mi_clave": mi_clave = valor; guardar_clave = true; break;
                }
            }
        }

        /* Muestra Form3 con los valores actuales; modo 0 pide los datos para enviar un correo */
        private void DatosCorreo(int modo)
        {
            // Form3 edits copies of the settings and writes them back to this form only when OK
            // passes its checks.
            Form3 datos = new Form3 { principal = this, modo = modo, vsalvartrasemail = salvartrasemail, vemail = mi_email, vservidor = mi_servidor, vssl = mi_ssl, vpuerto = mi_puerto, vusuario = mi_usuario, vclave = mi_clave };
            Dialogo(datos);
        }

        private void Preferencias_Click(object sender, EventArgs e)
        {
            DatosCorreo(1);
        }

        private void Modoavanzado_Click(object sender, EventArgs e)
        {
            // Flips the flag and the menu tick together, then saves without changing whether the
            // password is stored.
            AVANZADO = modoavanzado.Checked = !AVANZADO;
            SalvaCFG(guardar_clave);
        }

        /* ====================== Correo ====================== */

        private void Enviarcorreo_Click(object sender, EventArgs e)
        {
            // With neither player's address there is no one to send to, so the send stops before
            // any dialog opens.
            if (eti_white_email.Length == 0 && eti_black_email.Length == 0)
            {
                MessageBox.Show("La partida no tiene el correo de ningún jugador", "Enviar por correo", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // Mode 0 makes Form3 require a password; cancelling it leaves frmdatosemail_cancelar
            // true.
            DatosCorreo(0);
            if (frmdatosemail_cancelar)
                return;
            // The comment dialog runs only after the account data are accepted.
            Dialogo(new Form4 { principal = this });
            if (mi_comentario_cancelar)
                return;
            try
            {
                // Both the message and the SMTP client are disposed even when Send throws.
                using (System.Net.Mail.MailMessage correo = new System.Net.Mail.MailMessage())
                using (System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(mi_servidor, mi_puerto))
                {
                    correo.From = new System.Net.Mail.MailAddress(mi_email);
                    // Empty addresses and the sender's own address are skipped, so with only one's
                    // own address listed the message has no recipient and Send fails into the
                    // catch below.
                    foreach (string direccion in new[] { eti_white_email, eti_black_email })
                        if (direccion.Length > 0 && direccion != mi_email)
                            correo.To.Add(direccion);
                    correo.Subject = "Partida: " + eti_white + " - " + eti_black;
                    correo.Body = mi_comentario + "\r\n\r\n" + TextoPGN();
                    smtp.EnableSsl = mi_ssl;
                    smtp.Credentials = new System.Net.NetworkCredential(mi_usuario, mi_clave);
                    smtp.Send(correo);
                }
                // The status and the file save come only after Send returns without an exception.
                estado.Text = "Partida enviada por correo";
                if (salvartrasemail)
                {
                    // The file name is the game GUID, so sending the same game again overwrites
                    // its earlier file.
                    File.WriteAllText(senda_favorita + eti_guid + ".pgn", TextoPGN());
                    ult_fichero_salvado = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, whether an address parse, the connection, login, or the
                // file write. A failed write after a successful send still shows an error, though
                // the status already says the game was sent.
                MessageBox.Show(ex.Message, "Enviar por correo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /* ====================== PC a PC ====================== */

        private void Conectar_Click(object sender, EventArgs e)
        {
            // A new link object replaces the reference before the connection dialog opens.
            pcapc = new PCaPC(this);
            // The first IPv4 address of this host is offered as the local address; with none found
            // the field is empty.
            IPAddress ip = Array.Find(Dns.GetHostAddresses(Dns.GetHostName()), d => d.AddressFamily == AddressFamily.InterNetwork);
            ConexionPCaPC conexion = new ConexionPCaPC { principal = this, ipl = ip == null ? String.Empty : ip.ToString(), vpuerto = pcpcapcpuerto, vservidor = pcpcapcservidor, vipremota = pcpcapcremota };
            Dialogo(conexion);
        }

        private void Desconectar_Click(object sender, EventArgs e)
        {
            if (pcapc != null) pcapc.CierraPCaPC();
        }

        private void Ping_Click(object sender, EventArgs e)
        {
            if (pcapc != null) pcapc.LanzaPing();
        }

        private void Enviar_Click(object sender, EventArgs e)
        {
            // ';' closes a frame, so it travels as its escape.
            if (pcapc != null) pcapc.EnviaPCaPC(PCaPC.sCODTXT + mensaje.Text.Replace(";", "$#0059#$"));
            // The box is cleared even when there is no link and nothing was sent.
            mensaje.Text = String.Empty;
        }

        /// <summary>
        /// Waiting state: Connect is disabled and Disconnect enabled, so a second link can't be
        /// started.
        /// </summary>
        public void PCaPCConectando()
        {
            estado.Text = "Esperando al otro PC";
            conectar.Enabled = false;
            desconectar.Enabled = true;
        }

        /// <summary>
        /// Ping and messaging are enabled only once the link is up.
        /// </summary>
        public void PCaPCConectado()
        {
            estado.Text = "Conectado con el otro PC";
            ping.Enabled = mensaje.Enabled = enviar.Enabled = true;
        }

        /// <summary>
        /// Puts every link control back to its start-up state and drops the link object, so the
        /// next Connect builds a new one.
        /// </summary>
        public void PCaPCDesConectado()
        {
            estado.Text = "Sin conexión PC a PC";
            luz.BackColor = Color.Gray;
            ping.Enabled = mensaje.Enabled = enviar.Enabled = desconectar.Enabled = false;
            conectar.Enabled = true;
            pcapc = null;
        }

        public void PCaPCLuzIncierto()
        {
            luz.BackColor = Color.Yellow;
        }

        public void PCaPCLuzConectado()
        {
            luz.BackColor = Color.LimeGreen;
        }

        public void PCaPCMensajeRecibido(int codigo, string texto)
        {
            // Known codes get their own label, and any other code is logged with its number.
            if (codigo == PCaPC.CODTXT)
                registro.Items.Add("Recibido: " + texto);
            else if (codigo == PCaPC.CODPINGRCV)
                registro.Items.Add("Ping: " + texto + " ms");
            else
                registro.Items.Add("Mensaje " + codigo + ": " + texto);
            // Scrolls the log so the newest entry is visible.
            registro.TopIndex = registro.Items.Count - 1;
        }

        /* aviso: un aviso de desconexión; sonido: 0 sondeo sin respuesta, 1 conexión */
        public void Suena(bool aviso, int sonido)
        {
            (aviso ? System.Media.SystemSounds.Exclamation : sonido == 0 ? System.Media.SystemSounds.Beep : System.Media.SystemSounds.Asterisk).Play();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The link's threads are foreground threads: they must end for the process to end.
            if (pcapc != null) pcapc.CierraPCaPC();
        }

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.piezas = new System.Windows.Forms.ImageList(this.components);
            this.menu = new System.Windows.Forms.MenuStrip();
            this.menupartida = new System.Windows.Forms.ToolStripMenuItem();
            this.nuevapartida = new System.Windows.Forms.ToolStripMenuItem();
            this.datospartida = new System.Windows.Forms.ToolStripMenuItem();
            this.coronarpeon = new System.Windows.Forms.ToolStripMenuItem();
            this.enviarcorreo = new System.Windows.Forms.ToolStripMenuItem();
            this.menuopciones = new System.Windows.Forms.ToolStripMenuItem();
            this.modoavanzado = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencias = new System.Windows.Forms.ToolStripMenuItem();
            this.menupcapc = new System.Windows.Forms.ToolStripMenuItem();
            this.conectar = new System.Windows.Forms.ToolStripMenuItem();
            this.desconectar = new System.Windows.Forms.ToolStripMenuItem();
            this.ping = new System.Windows.Forms.ToolStripMenuItem();
            this.partida = new System.Windows.Forms.TextBox();
            this.estado = new System.Windows.Forms.Label();
            this.luz = new System.Windows.Forms.Label();
            this.registro = new System.Windows.Forms.ListBox();
            this.mensaje = new System.Windows.Forms.TextBox();
            this.enviar = new System.Windows.Forms.Button();
            this.menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // piezas
            // 
            this.piezas.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.piezas.ImageSize = new System.Drawing.Size(48, 48);
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menupartida,
            this.menuopciones,
            this.menupcapc});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(640, 24);
            this.menu.TabIndex = 0;
            // 
            // menupartida
            // 
            this.menupartida.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.nuevapartida,
            this.datospartida,
            this.coronarpeon,
            this.enviarcorreo});
            this.menupartida.Name = "menupartida";
            this.menupartida.Text = "Partida";
            // 
            // nuevapartida
            // 
            this.nuevapartida.Name = "nuevapartida";
            this.nuevapartida.Text = "Nueva partida";
            this.nuevapartida.Click += new System.EventHandler(this.Nuevapartida_Click);
            // 
            // datospartida
            // 
            this.datospartida.Name = "datospartida";
            this.datospartida.Text = "Datos de la partida";
            this.datospartida.Click += new System.EventHandler(this.Datospartida_Click);
            // 
            // coronarpeon
            // 
            this.coronarpeon.Name = "coronarpeon";
            this.coronarpeon.Text = "Coronar peón";
            this.coronarpeon.Click += new System.EventHandler(this.Coronarpeon_Click);
            // 
            // enviarcorreo
            // 
            this.enviarcorreo.Name = "enviarcorreo";
            this.enviarcorreo.Text = "Enviar por correo";
            this.enviarcorreo.Click += new System.EventHandler(this.Enviarcorreo_Click);
            // 
            // menuopciones
            // 
            this.menuopciones.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modoavanzado,
            this.preferencias});
            this.menuopciones.Name = "menuopciones";
            this.menuopciones.Text = "Opciones";
            // 
            // modoavanzado
            // 
            this.modoavanzado.Name = "modoavanzado";
            this.modoavanzado.Text = "Modo avanzado";
            this.modoavanzado.Click += new System.EventHandler(this.Modoavanzado_Click);
            // 
            // preferencias
            // 
            this.preferencias.Name = "preferencias";
            this.preferencias.Text = "Preferencias";
            this.preferencias.Click += new System.EventHandler(this.Preferencias_Click);
            // 
            // menupcapc
            // 
            this.menupcapc.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.conectar,
            this.desconectar,
            this.ping});
            this.menupcapc.Name = "menupcapc";
            this.menupcapc.Text = "PC a PC";
            // 
            // conectar
            // 
            this.conectar.Name = "conectar";
            this.conectar.Text = "Conectar";
            this.conectar.Click += new System.EventHandler(this.Conectar_Click);
            // 
            // desconectar
            // 
            this.desconectar.Enabled = false;
            this.desconectar.Name = "desconectar";
            this.desconectar.Text = "Desconectar";
            this.desconectar.Click += new System.EventHandler(this.Desconectar_Click);
            // 
            // ping
            // 
            this.ping.Enabled = false;
            this.ping.Name = "ping";
            this.ping.Text = "Ping";
            this.ping.Click += new System.EventHandler(this.Ping_Click);
            // 
            // partida
            // 
            this.partida.Font = new System.Drawing.Font("Courier New", 9F);
            this.partida.Location = new System.Drawing.Point(12, 36);
            this.partida.Multiline = true;
            this.partida.Name = "partida";
            this.partida.ReadOnly = true;
            this.partida.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.partida.Size = new System.Drawing.Size(616, 200);
            this.partida.TabIndex = 1;
            this.partida.TabStop = false;
            // 
            // estado
            // 
            this.estado.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.estado.Location = new System.Drawing.Point(12, 245);
            this.estado.Name = "estado";
            this.estado.Size = new System.Drawing.Size(584, 22);
            this.estado.TabIndex = 2;
            // 
            // luz
            // 
            this.luz.BackColor = System.Drawing.Color.Gray;
            this.luz.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.luz.Location = new System.Drawing.Point(606, 245);
            this.luz.Name = "luz";
            this.luz.Size = new System.Drawing.Size(22, 22);
            this.luz.TabIndex = 3;
            // 
            // registro
            // 
            this.registro.Location = new System.Drawing.Point(12, 276);
            this.registro.Name = "registro";
            this.registro.Size = new System.Drawing.Size(616, 108);
            this.registro.TabIndex = 4;
            // 
            // mensaje
            // 
            this.mensaje.Enabled = false;
            this.mensaje.Location = new System.Drawing.Point(12, 392);
            this.mensaje.Name = "mensaje";
            this.mensaje.Size = new System.Drawing.Size(520, 22);
            this.mensaje.TabIndex = 5;
            // 
            // enviar
            // 
            this.enviar.Enabled = false;
            this.enviar.Location = new System.Drawing.Point(540, 390);
            this.enviar.Name = "enviar";
            this.enviar.Size = new System.Drawing.Size(88, 26);
            this.enviar.TabIndex = 6;
            this.enviar.Text = "Enviar";
            this.enviar.UseVisualStyleBackColor = true;
            this.enviar.Click += new System.EventHandler(this.Enviar_Click);
            // 
            // Form1
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(640, 426);
            this.Controls.Add(this.enviar);
            this.Controls.Add(this.mensaje);
            this.Controls.Add(this.registro);
            this.Controls.Add(this.luz);
            this.Controls.Add(this.estado);
            this.Controls.Add(this.partida);
            this.Controls.Add(this.menu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menu;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dragón";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }









    /// <summary>
    /// Chooses the piece a pawn promotes to. Load picks the White or Black image set from turno and
    /// refuses closing until a button is pressed. Each button writes a signed code into
    /// principal.piezacoronada and closes the dialog.
    /// </summary>
    public class Form2 : Form
    {
        public Form1 principal;
        public int turno;

        private bool cancelado;

        private Button dama;
        private Button torre;
        private Button alfil;
        private Button caballo;
        private Button dragon;

        private System.ComponentModel.IContainer components = null;

        public Form2()
        {
            InitializeComponent();
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            // Images 3 to 6 and 16 are White's in the main form's piece list; the else branch uses
            // Black's 9 to 12 and 17.
            if (turno == 0)
            {
                dama.Image = principal.piezas.Images[3];
                torre.Image = principal.piezas.Images[4];
                alfil.Image = principal.piezas.Images[5];
                caballo.Image = principal.piezas.Images[6];
                dragon.Image = principal.piezas.Images[16];
            }
            else
            {
                dama.Image = principal.piezas.Images[9];
                torre.Image = principal.piezas.Images[10];
                alfil.Image = principal.piezas.Images[11];
                caballo.Image = principal.piezas.Images[12];
                dragon.Image = principal.piezas.Images[17];
            }
            // Set on load so that any close other than a piece button is refused.
            cancelado = true;
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close keeps the dialog open while no piece is chosen.
            e.Cancel = cancelado;
        }

        private void Dama_Click(object sender, EventArgs e)
        {
            // Positive for White and negative for Black; the other buttons follow the same rule
            // with 5, 3, 2 and 4.
            principal.piezacoronada = turno == 0 ? 6 : -6;
            cancelado = false;
            // cancelado is cleared first so that Form2_FormClosing no longer refuses the close.
            Dispose();
        }

        private void Torre_Click(object sender, EventArgs e)
        {
            principal.piezacoronada = turno == 0 ? 5 : -5;
            cancelado = false;
            Dispose();
        }

        private void Alfil_Click(object sender, EventArgs e)
        {
            principal.piezacoronada = turno == 0 ? 3 : -3;
            cancelado = false;
            Dispose();
        }

        private void Caballo_Click(object sender, EventArgs e)
        {
            principal.piezacoronada = turno == 0 ? 2 : -2;
            cancelado = false;
            Dispose();
        }

        private void Dragon_Click(object sender, EventArgs e)
        {
            principal.piezacoronada = turno == 0 ? 4 : -4;
            cancelado = false;
            Dispose();
        }

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.dama = new System.Windows.Forms.Button();
            this.torre = new System.Windows.Forms.Button();
            this.alfil = new System.Windows.Forms.Button();
            this.caballo = new System.Windows.Forms.Button();
            this.dragon = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dama
            // 
            this.dama.Location = new System.Drawing.Point(12, 12);
            this.dama.Name = "dama";
            this.dama.Size = new System.Drawing.Size(68, 68);
            this.dama.TabIndex = 1;
            this.dama.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.dama.UseVisualStyleBackColor = true;
            this.dama.Click += new System.EventHandler(this.Dama_Click);
            // 
            // torre
            // 
            this.torre.Location = new System.Drawing.Point(80, 12);
            this.torre.Name = "torre";
            this.torre.Size = new System.Drawing.Size(68, 68);
            this.torre.TabIndex = 2;
            this.torre.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.torre.UseVisualStyleBackColor = true;
            this.torre.Click += new System.EventHandler(this.Torre_Click);
            // 
            // alfil
            // 
            this.alfil.Location = new System.Drawing.Point(148, 12);
            this.alfil.Name = "alfil";
            this.alfil.Size = new System.Drawing.Size(68, 68);
            this.alfil.TabIndex = 3;
            this.alfil.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.alfil.UseVisualStyleBackColor = true;
            this.alfil.Click += new System.EventHandler(this.Alfil_Click);
            // 
            // caballo
            // 
            this.caballo.Location = new System.Drawing.Point(216, 12);
            this.caballo.Name = "caballo";
            this.caballo.Size = new System.Drawing.Size(68, 68);
            this.caballo.TabIndex = 4;
            this.caballo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.caballo.UseVisualStyleBackColor = true;
            this.caballo.Click += new System.EventHandler(this.Caballo_Click);
            // 
            // dragon
            // 
            this.dragon.Location = new System.Drawing.Point(284, 12);
            this.dragon.Name = "dragon";
            this.dragon.Size = new System.Drawing.Size(68, 68);
            this.dragon.TabIndex = 5;
            this.dragon.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.dragon.UseVisualStyleBackColor = true;
            this.dragon.Click += new System.EventHandler(this.Dragon_Click);
            // 
            // Form2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.ClientSize = new System.Drawing.Size(366, 95);
            this.Controls.Add(this.dragon);
            this.Controls.Add(this.caballo);
            this.Controls.Add(this.alfil);
            this.Controls.Add(this.torre);
            this.Controls.Add(this.dama);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form2";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Pieza a coronar";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2_FormClosing);
            this.Load += new System.EventHandler(this.Form2_Load);
            this.ResumeLayout(false);

        }
    }









    /// <summary>
    /// Collects mail account settings and, in preferences mode, the favourite folder. Callers fill
    /// the v fields, modo and principal before it loads; the values come back through principal only
    /// on success.
    /// </summary>
    public class Form3 : Form
    {
        public Form1 principal;

        private bool cancelado;
        public bool vsalvartrasemail = false;
        public string vemail = String.Empty;
        public string vservidor = String.Empty;
        public bool vssl = false;
        /// <summary>
        /// If a caller doesn't set it, the port box shows "-1".
        /// </summary>
        public int vpuerto = -1;
        public string vusuario = String.Empty;
        public string vclave = String.Empty;

        /// <summary>
        /// 0 collects data for sending a mail and requires a password; any other value is the
        /// preferences view.
        /// </summary>
        public int modo;

        private Label label1;
        private TextBox email;
        private CheckBox guardar;
        private Button ok;
        private TextBox servidor;
        private Label label2;
        private TextBox puerto;
        private Label label3;
        private TextBox usuario;
        private Label label4;
        private TextBox clave;
        private Label label5;
        private CheckBox ssl;
        private CheckBox verclave;
        private Label label6;
        private Label favoritos;
        private Button selsenda;
        private Button cuentadragon;
        private CheckBox salvartrasemail;

        private System.ComponentModel.IContainer components = null;

        public Form3()
        {
            InitializeComponent();
        }

        private void Form3_Load(object sender, EventArgs e)
        {
            if (modo == 0)
            {
                Text = "Datos para el envío de correo";
                label6.Visible = favoritos.Visible = selsenda.Visible = false;
            }
            else
            {
                Text = "Preferencias";
                label6.Visible = favoritos.Visible = selsenda.Visible = true;
            }
            // The non-advanced mode hides these controls whatever modo is.
            if (!principal.AVANZADO)
            {
                label6.Visible = false;
                favoritos.Visible = false;
                selsenda.Visible = false;
                salvartrasemail.Visible = false;
            }

            salvartrasemail.Checked = vsalvartrasemail;
            email.Text = vemail;
            servidor.Text = vservidor;
            ssl.Checked = vssl;
            puerto.Text = vpuerto.ToString();
            usuario.Text = vusuario;
            clave.Text = vclave;
            favoritos.Text = principal.senda_favorita;

            // Revealing the password is allowed only when the box starts empty, so a stored
            // password cannot be shown.
            verclave.Enabled = clave.Text.Length == 0;
            // Any close counts as cancel until OK or the preset-account button clears this.
            cancelado = true;
            // Shown here so the form is visible and the Focus call below can take effect.
            Show();
            // With every account field filled in but no password, the cursor goes straight to the
            // password box.
            if (vemail.Length > 0 && vservidor.Length > 0 && puerto.Text.Length > 0 && vusuario.Length > 0)
            {
                if(clave.Text.Length == 0)
                    clave.Focus();
            }
        }

        private void Form3_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, so the caller always sees the result of the last close.
            principal.frmdatosemail_cancelar = cancelado;
        }

        /// <summary>
        /// Each failed check shows a message and returns with the dialog still open. Earlier fields
        /// may already have been copied into the v fields by then, but nothing reaches the main form
        /// until every check passes.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                vsalvartrasemail = salvartrasemail.Checked;
                vemail = email.Text.Trim();
                if (vemail.Length == 0)
                {
                    MessageBox.Show("El correo no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // EmailCorrecto shows its own message, so this branch only returns.
                if (!Form1.EmailCorrecto(vemail, "Dirección de correo"))
                {
                    return;
                }
                vservidor = servidor.Text.Trim();
                if (vservidor.Length == 0)
                {
                    MessageBox.Show("El servidor no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                vssl = ssl.Checked;
                // An empty port is reported with its own message before the conversion is tried.
                if (puerto.Text.Length == 0)
                {
                    MessageBox.Show("El puerto no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                try
                {
                    // Text such as "abc" or "99999999999" throws, and the message is shown with
                    // the dialog still open.
                    vpuerto = Convert.ToInt32(puerto.Text.Trim());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                vusuario = email.Text.Trim();
                vclave = clave.Text.Trim();
                // Only the mail-sending mode needs a password; preferences may be saved without
                // one.
                if (modo == 0 && vclave.Length == 0)
                {
                    MessageBox.Show("La clave no puede estar vacía", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            // Reached only when every check passed, so the main form never holds half-checked
            // values.
            principal.salvartrasemail = vsalvartrasemail;
            principal.mi_email = vemail;
            principal.mi_servidor = vservidor;
            principal.mi_ssl = vssl;
            principal.mi_puerto = vpuerto;
            principal.mi_usuario = vusuario;
            principal.mi_clave = vclave;
            // Copied even when the folder controls are hidden; it then keeps the value shown at
            // load.
            principal.senda_favorita = favoritos.Text;

            // guardar starts checked, so by default the password goes into the configuration file.
            principal.SalvaCFG(guardar.Checked);

            principal.frmdatosemail_cancelar = false;
            cancelado = false;
            Dispose();
        }

        private void Verclave_CheckedChanged(object sender, EventArgs e)
        {
            if (verclave.Checked)
            {
                // '\0' turns off masking and shows the text as typed.
                clave.PasswordChar = '\0';
            }
            else
            {
                clave.PasswordChar = '*';
            }
        }

        private void Selsenda_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialogo = new FolderBrowserDialog
            {
                Description = "Carpeta favorita para las partidas",
                ShowNewFolderButton = true,
                SelectedPath = favoritos.Text
            };
            if (dialogo.ShowDialog() == DialogResult.OK)
            {
                // The separator is added because the folder is later joined to a file name by
                // plain concatenation.
                favoritos.Text = dialogo.SelectedPath + Path.DirectorySeparatorChar;
            }
        }

        private void Cuentadragon_Click(object sender, EventArgs e)
        {
            // Writes a preset account straight into the main form without the field checks, then
            // saves and closes like a successful OK.
            principal.mi_usuario = principal.mi_email = "cuenta.partidas@correo.example";
            principal.mi_servidor = "smtp.gmail.com";
            principal.mi_ssl = true;
            principal.mi_puerto = 587;
            principal.mi_clave = "<SMTP_PASSWORD>";

            principal.SalvaCFG(guardar.Checked);

            principal.frmdatosemail_cancelar = false;
            cancelado = false;
            Dispose();
        }

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form3));
            this.label1 = new System.Windows.Forms.Label();
            this.email = new System.Windows.Forms.TextBox();
            this.guardar = new System.Windows.Forms.CheckBox();
            this.ok = new System.Windows.Forms.Button();
            this.servidor = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.puerto = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.usuario = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.clave = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ssl = new System.Windows.Forms.CheckBox();
            this.verclave = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.favoritos = new System.Windows.Forms.Label();
            this.selsenda = new System.Windows.Forms.Button();
            this.cuentadragon = new System.Windows.Forms.Button();
            this.salvartrasemail = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 150);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Email";
            // 
            // email
            // 
            this.email.Location = new System.Drawing.Point(188, 150);
            this.email.Name = "email";
            this.email.Size = new System.Drawing.Size(421, 22);
            this.email.TabIndex = 3;
            // 
            // guardar
            // 
            this.guardar.AutoSize = true;
            this.guardar.Checked = true;
            this.guardar.CheckState = System.Windows.Forms.CheckState.Checked;
            this.guardar.Location = new System.Drawing.Point(449, 210);
            this.guardar.Name = "guardar";
            this.guardar.Size = new System.Drawing.Size(135, 21);
            this.guardar.TabIndex = 10;
            this.guardar.Text = "Guardar la clave";
            this.guardar.UseVisualStyleBackColor = true;
            // 
            // ok
            // 
            this.ok.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ok.ForeColor = System.Drawing.Color.Blue;
            this.ok.Location = new System.Drawing.Point(638, 211);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 32);
            this.ok.TabIndex = 11;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.Ok_Click);
            // 
            // servidor
            // 
            this.servidor.Location = new System.Drawing.Point(188, 94);
            this.servidor.Name = "servidor";
            this.servidor.Size = new System.Drawing.Size(421, 22);
            this.servidor.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(31, 94);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Servidor";
            // 
            // puerto
            // 
            this.puerto.Location = new System.Drawing.Point(188, 122);
            this.puerto.Name = "puerto";
            this.puerto.Size = new System.Drawing.Size(76, 22);
            this.puerto.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(31, 122);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 17);
            this.label3.TabIndex = 6;
            this.label3.Text = "Puerto";
            // 
            // usuario
            // 
            this.usuario.Location = new System.Drawing.Point(188, 65);
            this.usuario.Name = "usuario";
            this.usuario.Size = new System.Drawing.Size(421, 22);
            this.usuario.TabIndex = 7;
            this.usuario.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(31, 65);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 17);
            this.label4.TabIndex = 8;
            this.label4.Text = "Usuario";
            this.label4.Visible = false;
            // 
            // clave
            // 
            this.clave.Location = new System.Drawing.Point(188, 178);
            this.clave.Name = "clave";
            this.clave.PasswordChar = '*';
            this.clave.Size = new System.Drawing.Size(421, 22);
            this.clave.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(31, 178);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(43, 17);
            this.label5.TabIndex = 10;
            this.label5.Text = "Clave";
            // 
            // ssl
            // 
            this.ssl.AutoSize = true;
            this.ssl.Checked = true;
            this.ssl.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ssl.Location = new System.Drawing.Point(615, 96);
            this.ssl.Name = "ssl";
            this.ssl.Size = new System.Drawing.Size(98, 21);
            this.ssl.TabIndex = 5;
            this.ssl.Text = "TLS o SSL";
            this.ssl.UseVisualStyleBackColor = true;
            // 
            // verclave
            // 
            this.verclave.AutoSize = true;
            this.verclave.Location = new System.Drawing.Point(188, 210);
            this.verclave.Name = "verclave";
            this.verclave.Size = new System.Drawing.Size(104, 21);
            this.verclave.TabIndex = 9;
            this.verclave.Text = "Ver la clave";
            this.verclave.UseVisualStyleBackColor = true;
            this.verclave.CheckedChanged += new System.EventHandler(this.Verclave_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(32, 34);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(113, 17);
            this.label6.TabIndex = 14;
            this.label6.Text = "Carpeta Favorita";
            // 
            // favoritos
            // 
            this.favoritos.BackColor = System.Drawing.Color.White;
            this.favoritos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.favoritos.Location = new System.Drawing.Point(188, 34);
            this.favoritos.Name = "favoritos";
            this.favoritos.Size = new System.Drawing.Size(491, 22);
            this.favoritos.TabIndex = 1;
            // 
            // selsenda
            // 
            this.selsenda.Image = ((System.Drawing.Image)(resources.GetObject("selsenda.Image")));
            this.selsenda.Location = new System.Drawing.Point(685, 31);
            this.selsenda.Name = "selsenda";
            this.selsenda.Size = new System.Drawing.Size(28, 28);
            this.selsenda.TabIndex = 2;
            this.selsenda.UseVisualStyleBackColor = true;
            this.selsenda.Click += new System.EventHandler(this.Selsenda_Click);
            // 
            // cuentadragon
            // 
            this.cuentadragon.Location = new System.Drawing.Point(18, 211);
            this.cuentadragon.Name = "cuentadragon";
            this.cuentadragon.Size = new System.Drawing.Size(149, 32);
            this.cuentadragon.TabIndex = 15;
            this.cuentadragon.Text = "Cuenta Dragón";
            this.cuentadragon.UseVisualStyleBackColor = true;
            this.cuentadragon.Click += new System.EventHandler(this.Cuentadragon_Click);
            // 
            // salvartrasemail
            // 
            this.salvartrasemail.AutoSize = true;
            this.salvartrasemail.Location = new System.Drawing.Point(188, 6);
            this.salvartrasemail.Name = "salvartrasemail";
            this.salvartrasemail.Size = new System.Drawing.Size(228, 21);
            this.salvartrasemail.TabIndex = 16;
            this.salvartrasemail.Text = "Salvar partidas al enviar correo";
            this.salvartrasemail.UseVisualStyleBackColor = true;
            // 
            // Form3
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(725, 248);
            this.Controls.Add(this.salvartrasemail);
            this.Controls.Add(this.cuentadragon);
            this.Controls.Add(this.selsenda);
            this.Controls.Add(this.favoritos);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.verclave);
            this.Controls.Add(this.ssl);
            this.Controls.Add(this.clave);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.usuario);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.puerto);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.servidor);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.guardar);
            this.Controls.Add(this.email);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form3";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preferencias";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form3_FormClosing);
            this.Load += new System.EventHandler(this.Form3_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }



    /// <summary>
    /// Asks for a free-text comment for the mail body. Load sets the cancel flag, FormClosing
    /// copies it to principal.mi_comentario_cancelar, and OK stores the text in
    /// principal.mi_comentario and clears the flag before closing.
    /// </summary>
    public class Form4 : Form
    {
        public Form1 principal;

        private bool cancelado;

        private TextBox texto;
        private Button borrar;
        private Button ok;

        private System.ComponentModel.IContainer components = null;

        public Form4()
        {
            InitializeComponent();
        }

        private void Form4_Load(object sender, EventArgs e)
        {
            // Treated as cancelled unless OK is pressed.
            cancelado = true;
        }

        private void Form4_FormClosing(object sender, FormClosingEventArgs e)
        {
            principal.mi_comentario_cancelar = cancelado;
        }

        private void Borra_Click(object sender, EventArgs e)
        {
            texto.Text = String.Empty;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            // Stored as typed; the mail body puts it before the PGN text, and an empty comment
            // leaves only the blank lines.
            principal.mi_comentario = texto.Text;
            cancelado = false;
            Dispose();
        }

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.texto = new System.Windows.Forms.TextBox();
            this.borrar = new System.Windows.Forms.Button();
            this.ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // texto
            // 
            this.texto.Location = new System.Drawing.Point(12, 12);
            this.texto.Multiline = true;
            this.texto.Name = "texto";
            this.texto.Size = new System.Drawing.Size(541, 60);
            this.texto.TabIndex = 0;
            // 
            // borrar
            // 
            this.borrar.Location = new System.Drawing.Point(12, 78);
            this.borrar.Name = "borrar";
            this.borrar.Size = new System.Drawing.Size(98, 27);
            this.borrar.TabIndex = 1;
            this.borrar.Text = "Borra";
            this.borrar.UseVisualStyleBackColor = true;
            this.borrar.Click += new System.EventHandler(this.Borra_Click);
            // 
            // ok
            // 
            this.ok.ForeColor = System.Drawing.Color.Blue;
            this.ok.Location = new System.Drawing.Point(455, 78);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(98, 27);
            this.ok.TabIndex = 2;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.Ok_Click);
            // 
            // Form4
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(568, 112);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.borrar);
            this.Controls.Add(this.texto);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form4";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Comentario a incluir en el correo";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form4_FormClosing);
            this.Load += new System.EventHandler(this.Form4_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
