using System;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Drawing;
using System.Windows.Forms;

namespace Dragon
{
    /// <summary>
    /// Lets the player pick the piece a pawn promotes to. The caller must set principal and turno
    /// before the form loads.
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

        /// <summary>
        /// Turno 0 takes the first image set and any other value takes the second, matching the
        /// sign used in the click handlers.
        /// </summary>
        private void Form2_Load(object sender, EventArgs e)
        {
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
            // Until a piece button is pressed, the close request is refused, so the dialog cannot
            // be dismissed without a choice.
            cancelado = true;
        }

        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = cancelado;
        }

        private void Dama_Click(object sender, EventArgs e)
        {
            // The piece code is positive for turno 0 and negated for the other side. Codes: queen
            // 6, rook 5, dragon 4, bishop 3, knight 2.
            principal.piezacoronada = turno == 0 ? 6 : -6;
            cancelado = false;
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
    /// s1 to s7, modo and principal before it loads; the values come back through principal only on
    /// success.
    /// </summary>
    public class Form3 : Form
    {
        public Form1 principal;

        private bool cancelado;
        public bool s1 = false;
        public string s2 = String.Empty;
        public string s3 = String.Empty;
        public bool s4 = false;
        /// <summary>
        /// Starts at -1 so an unset port shows as "-1" in the box until the caller supplies one.
        /// </summary>
        public int s5 = -1;
        public string s6 = String.Empty;
        public string s7 = String.Empty;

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
            // Mode 0 is the mail-sending prompt, where the favourite folder row is hidden; any
            // other value shows the preferences variant.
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
            if (!principal.AVANZADO)
            {
                label6.Visible = false;
                favoritos.Visible = false;
                selsenda.Visible = false;
                salvartrasemail.Visible = false;
            }

            salvartrasemail.Checked = s1;
            email.Text = s2;
            servidor.Text = s3;
            ssl.Checked = s4;
            puerto.Text = s5.ToString();
            usuario.Text = s6;
            clave.Text = s7;
            favoritos.Text = principal.senda_favorita;

            // The show-password box can only be used when the dialog opens with an empty password.
            verclave.Enabled = clave.Text.Length == 0;
            // Stays true until OK or the preset button succeeds, so closing the window any other
            // way reports a cancel to the main form.
            cancelado = true;
            // The form is shown before focusing the password box because a control cannot take
            // focus while its form is not yet visible.
            Show();
            // When every other field is already filled, focus goes straight to the password box,
            // as it is the only field left to type.
            if (s2.Length > 0 && s3.Length > 0 && puerto.Text.Length > 0 && s6.Length > 0)
            {
                if(clave.Text.Length == 0)
                    clave.Focus();
            }
        }

        private void Form3_FormClosing(object sender, FormClosingEventArgs e)
        {
            principal.frmdatosemail_cancelar = cancelado;
        }

        /// <summary>
        /// Each failed check shows a message and returns with the dialog still open. Earlier fields
        /// may already have been copied into s1 to s7 by then, but nothing reaches the main form
        /// until every check passes.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            try
            {
                s1 = salvartrasemail.Checked;
                s2 = email.Text.Trim();
                if (s2.Length == 0)
                {
                    MessageBox.Show("El correo no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                if (!Form1.EmailCorrecto(s2, "Dirección de correo"))
                {
                    return;
                }
                s3 = servidor.Text.Trim();
                if (s3.Length == 0)
                {
                    MessageBox.Show("El servidor no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                s4 = ssl.Checked;
                if (puerto.Text.Length == 0)
                {
                    MessageBox.Show("El puerto no puede estar vacío", "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                // Convert.ToInt32 throws on non-numeric text such as "abc" or on values past Int32
                // range, and that message is shown as is. No range check follows, so 0 or 99999
                // are accepted.
                try
                {
                    s5 = Convert.ToInt32(puerto.Text.Trim());
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Datos incorrectos", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                s6 = email.Text.Trim();
                s7 = clave.Text.Trim();
                // A password is required only in mail-sending mode; in preferences mode it may be
                // left empty.
                if (modo == 0 && s7.Length == 0)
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

            principal.salvartrasemail = s1;
            principal.mi_email = s2;
            principal.mi_servidor = s3;
            principal.mi_ssl = s4;
            principal.mi_puerto = s5;
            principal.mi_usuario = s6;
            principal.mi_clave = s7;
            principal.senda_favorita = favoritos.Text;

            // Whether the password is written to the saved configuration depends on the "save
            // password" box, which starts checked.
            principal.SalvaCFG(guardar.Checked);

            // Set here as well as in FormClosing so the main form sees a confirmed result.
            principal.frmdatosemail_cancelar = false;
            cancelado = false;
            Dispose();
        }

        private void Verclave_CheckedChanged(object sender, EventArgs e)
        {
            if (verclave.Checked)
            {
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
                // A separator is appended so the stored folder can have a file name joined
                // straight onto it.
                favoritos.Text = dialogo.SelectedPath + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Fills the main form's mail settings with fixed values, skipping the typed fields and all
        /// their checks, then saves and closes like OK.
        /// </summary>
        private void Cuentadragon_Click(object sender, EventArgs e)
        {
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
    /// Asks for a comment to add to a mailed game. The result goes to principal, and a close
    /// without OK is reported as a cancel.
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
            // Stored exactly as typed, so an empty comment still counts as a confirmed one.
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
