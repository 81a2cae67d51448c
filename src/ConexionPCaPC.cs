using System;
using System.Windows.Forms;

namespace Dragon {
  public class ConexionPCaPC : Form {
    public Form1 principal;
    public string ipl;
    public string vpuerto;
    public bool vservidor;
    public string vipremota;
    /// <summary>
    /// Starts true on every load and is cleared only after a successful connect; the closing
    /// handler reads it to decide whether to drop the main form's pcapc link.
    /// </summary>
    bool cancelado;
    private Button ver;
    private Label ipext;
    private Label label5;
    private TextBox puerto;
    private Label label3;
    private Button ok;
    private Panel remoto;
    private RadioButton cliente;
    private RadioButton servidor;
    private TextBox ipremota;
    private Label label2;
    private Label ipint;
    private Label label4;
    private System.ComponentModel.IContainer components = null;

    public ConexionPCaPC() {
      InitializeComponent();
    }

    private void ConexionPCaPC_Load(object sender, EventArgs e) {
      // Reset on each load so that closing the dialog without a successful OK counts as a cancel.
      cancelado = true;
      ipint.Text = ipl;
      // Both radio buttons sit in the same panel, so checking servidor unchecks the
      // designer-default cliente, and the CheckedChanged handlers then disable the remote-address
      // box.
      servidor.Checked = vservidor;
      // An empty vpuerto means no earlier values were passed in, so the port and address come from
      // the clipboard text or fall back to fixed defaults.
      if (vpuerto.Length == 0) {
        // Puerto no inicializado
        try {
          string t = Clipboard.GetText().Trim();
          if(t.StartsWith("ServidorLocalDragon:")) {
            puerto.Text = t.Substring(20, 5).TrimStart('0');
            ipremota.Text = t.Substring(26).Trim();
          }
          else {
            puerto.Text = "4141";
            ipremota.Text = "192.168.1.2";
          }
        }
        catch {
          puerto.Text = "4141";
          ipremota.Text = "192.168.1.2";
        }
      }
      else {
        puerto.Text = vpuerto;
        ipremota.Text = vipremota;
      }

    }

    private void ConexionPCaPC_FormClosing(object sender, FormClosingEventArgs e) {
      // Clearing pcapc here discards the pending peer link when no connection was made.
      if(cancelado) principal.pcapc = null;
    }

    private void Ok_Click(object sender, EventArgs e) {
      int p;
      if(puerto.Text.Trim().Length == 0) {
        MessageBox.Show("El número de puerto es imprescindible", "Conexión PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      try {
        // Non-numeric or out-of-Int32 text makes this throw, which lands in the catch below; the
        // accepted range is 1025 to 65535.
        p = Convert.ToInt32(puerto.Text.Trim());
        if(p <= 1024) {
          MessageBox.Show("El número de puerto ha de ser mayor que 1024", "Conexión PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
        if(p > 65535) {
          MessageBox.Show("El número de puerto ha de ser inferior a 65536", "Conexión PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }
      catch {
        MessageBox.Show("El número de puerto es incorrecto", "Conexión PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // Only a guest must supply the remote address.
      if(cliente.Checked && ipremota.Text.Trim().Length == 0) {
        MessageBox.Show("La dirección IP remota es imprescindible", "Conexión PC a PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // On a false result the dialog stays open so the user can correct the values and retry.
      if(principal.pcapc.ConectaPCaPC(servidor.Checked, ipremota.Text.Trim(), puerto.Text.Trim())) {
        // Only the host copies its details, its own address and the port padded to five digits so
        // the guest's fixed offsets in the Load handler line up.
        if(servidor.Checked) Clipboard.SetText(string.Format("ServidorLocalDragon:{0:D5}:{1}", p, ipl));
        // Cleared before Dispose so the closing handler, if it runs, keeps principal.pcapc.
        cancelado = false;
        principal.PCaPCConectando();
        Dispose();
      }
    }

    private void Ver_Click(object sender, EventArgs e) {
      Cursor = Cursors.WaitCursor;
      // Inputs are locked and DoEvents repaints them and the cursor before IpExterna blocks the UI
      // thread.
      remoto.Enabled = puerto.Enabled = ver.Enabled = ok.Enabled = false;
      Application.DoEvents();
      ipext.Text = principal.pcapc.IpExterna();
      remoto.Enabled = puerto.Enabled = ver.Enabled = ok.Enabled = true;
      Cursor = Cursors.Default;
      Application.DoEvents();
    }

    /// <summary>
    /// The remote address is editable only in guest mode.
    /// </summary>
    private void Servidor_CheckedChanged(object sender, EventArgs e) {
      ipremota.Enabled = cliente.Checked;
    }

    private void Cliente_CheckedChanged(object sender, EventArgs e) {
      ipremota.Enabled = cliente.Checked;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Código generado por el Diseñador de Windows Forms

    private void InitializeComponent()
		{
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConexionPCaPC));
      this.ver = new System.Windows.Forms.Button();
      this.ipext = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.puerto = new System.Windows.Forms.TextBox();
      this.label3 = new System.Windows.Forms.Label();
      this.ok = new System.Windows.Forms.Button();
      this.remoto = new System.Windows.Forms.Panel();
      this.cliente = new System.Windows.Forms.RadioButton();
      this.servidor = new System.Windows.Forms.RadioButton();
      this.ipremota = new System.Windows.Forms.TextBox();
      this.label2 = new System.Windows.Forms.Label();
      this.ipint = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.remoto.SuspendLayout();
      this.SuspendLayout();
      // 
      // ver
      // 
      this.ver.Image = ((System.Drawing.Image)(resources.GetObject("ver.Image")));
      this.ver.Location = new System.Drawing.Point(286, 5);
      this.ver.Name = "ver";
      this.ver.Size = new System.Drawing.Size(34, 24);
      this.ver.TabIndex = 69;
      this.ver.UseVisualStyleBackColor = true;
      this.ver.Click += new System.EventHandler(this.Ver_Click);
      // 
      // ipext
      // 
      this.ipext.Location = new System.Drawing.Point(111, 9);
      this.ipext.Name = "ipext";
      this.ipext.Size = new System.Drawing.Size(164, 17);
      this.ipext.TabIndex = 68;
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(12, 9);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(82, 22);
      this.label5.TabIndex = 67;
      this.label5.Text = "IP Externa";
      // 
      // puerto
      // 
      this.puerto.Location = new System.Drawing.Point(111, 70);
      this.puerto.Name = "puerto";
      this.puerto.Size = new System.Drawing.Size(81, 22);
      this.puerto.TabIndex = 63;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(12, 70);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(82, 22);
      this.label3.TabIndex = 62;
      this.label3.Text = "Puerto";
      // 
      // ok
      // 
      this.ok.Location = new System.Drawing.Point(258, 181);
      this.ok.Name = "ok";
      this.ok.Size = new System.Drawing.Size(62, 24);
      this.ok.TabIndex = 61;
      this.ok.Text = "OK";
      this.ok.UseVisualStyleBackColor = true;
      this.ok.Click += new System.EventHandler(this.Ok_Click);
      // 
      // remoto
      // 
      this.remoto.Controls.Add(this.cliente);
      this.remoto.Controls.Add(this.servidor);
      this.remoto.Controls.Add(this.ipremota);
      this.remoto.Controls.Add(this.label2);
      this.remoto.Location = new System.Drawing.Point(0, 102);
      this.remoto.Name = "remoto";
      this.remoto.Size = new System.Drawing.Size(321, 67);
      this.remoto.TabIndex = 60;
      // 
      // cliente
      // 
      this.cliente.AutoSize = true;
      this.cliente.Checked = true;
      this.cliente.Location = new System.Drawing.Point(183, 6);
      this.cliente.Name = "cliente";
      this.cliente.Size = new System.Drawing.Size(78, 21);
      this.cliente.TabIndex = 11;
      this.cliente.TabStop = true;
      this.cliente.Text = "Invitado";
      this.cliente.UseVisualStyleBackColor = true;
      this.cliente.CheckedChanged += new System.EventHandler(this.Cliente_CheckedChanged);
      // 
      // servidor
      // 
      this.servidor.AutoSize = true;
      this.servidor.Location = new System.Drawing.Point(44, 6);
      this.servidor.Name = "servidor";
      this.servidor.Size = new System.Drawing.Size(82, 21);
      this.servidor.TabIndex = 10;
      this.servidor.Text = "Servidor";
      this.servidor.UseVisualStyleBackColor = true;
      this.servidor.CheckedChanged += new System.EventHandler(this.Servidor_CheckedChanged);
      // 
      // ipremota
      // 
      this.ipremota.Location = new System.Drawing.Point(111, 38);
      this.ipremota.Name = "ipremota";
      this.ipremota.Size = new System.Drawing.Size(164, 22);
      this.ipremota.TabIndex = 9;
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(12, 38);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(82, 22);
      this.label2.TabIndex = 8;
      this.label2.Text = "IP remota";
      // 
      // ipint
      // 
      this.ipint.Location = new System.Drawing.Point(111, 39);
      this.ipint.Name = "ipint";
      this.ipint.Size = new System.Drawing.Size(164, 17);
      this.ipint.TabIndex = 71;
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(12, 39);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(82, 22);
      this.label4.TabIndex = 70;
      this.label4.Text = "IP Interna";
      // 
      // ConexionPCaPC
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(333, 214);
      this.Controls.Add(this.ipint);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.ver);
      this.Controls.Add(this.ipext);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.puerto);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.ok);
      this.Controls.Add(this.remoto);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Name = "ConexionPCaPC";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "ConexionPCaPC";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConexionPCaPC_FormClosing);
      this.Load += new System.EventHandler(this.ConexionPCaPC_Load);
      this.remoto.ResumeLayout(false);
      this.remoto.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
		}
    #endregion
  }
}
