/*
 * Edits the game header fields held by the parent form and, in advanced mode when a position is
 * required, lets the user build a start position by dragging pieces, then checks it and turns it
 * into a FEN string through principal.CodificaFEN. Load copies the header values from principal
 * into the controls, then either sizes the board and sets the starting position or shrinks the
 * window and disables the position editor. The mouse handlers share drag state: a press lifts a
 * piece from tab_cua or from the side boxes and snapshots the board into copia, each move repaints
 * over that snapshot, and release drops the piece back into tab_cua. OK validates the input,
 * writes the fields back to principal and clears cancelado. FormClosing refuses to close in
 * position mode until that has happened.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Dragon
{
    public class Form5 : System.Windows.Forms.Form
    {
        /* Objetos, variables y constantes públicas */
        public Form1 principal;             /* Formulario padre y principal */
		/// <summary>
		/// Must be set by the caller before the form loads, together with principal. When true and
		/// principal.AVANZADO is set, the board editor is active and closing without a successful
		/// OK is refused.
		/// </summary>
		public bool con_posicion;           /* Indica si se entra con posición establecida (manual) o no */

        /* Variables privadas para la posición y cálculos (edición posiciones manual) */
        bool cancelado;
        /// <summary>
        /// Pixel side of one square. ReEscala fixes it at 48, giving dim_tab = 384 and
        /// medio_escaque = 24.
        /// </summary>
        int dim_escaque;                    // Tamaño del escaque
        int medio_escaque;                  /* Medio escaque */
        int dim_tab;                        // Tamaño del tablero físico
        /// <summary>
        /// Top-left pixel of the area last covered by the dragged piece. MuestraPieza restores that
        /// area from copia before drawing the piece at its new place.
        /// </summary>
        int xa, ya;                         /* Coordenadas del puntero del ratón */
        readonly System.Drawing.GraphicsUnit unidades = GraphicsUnit.Pixel;
        /// <summary>
        /// Destination rectangle of the restore in MuestraPieza, placed one pixel up and left of
        /// porciond. Both are sized to one square in ReEscala.
        /// </summary>
        System.Drawing.Rectangle porcionf = new Rectangle();
        /// <summary>
        /// Source rectangle inside copia for the same restore.
        /// </summary>
        System.Drawing.Rectangle porciond = new Rectangle();
        bool arrastrando = false;           // Indica que se ha cogido una pieza con el ratón y se está arrastrando
        /// <summary>
        /// Snapshot of the board taken at drag start, after the lifted square has been emptied, so
        /// it shows the board without the dragged piece.
        /// </summary>
        Bitmap copia;                       // Copia de la mesa sin la casilla desde la que se está arrastrando
        Rectangle rect;                     // Rectángulo del tablero usado
        /// <summary>
        /// Signed piece code: positive for white, negative for black. Drawing adds 8 to it to index
        /// indicepieza, so its range is -8..8.
        /// </summary>
        int piezaseleccionada;              // Pieza seleccionada con el ratón (número con signo)
        /// <summary>
        /// Indexed [columna, fila]: column 0 is the left file and row 0 is the bottom rank, which
        /// holds White's back rank in PosicionInicial. A value of 0 means the square is empty.
        /// </summary>
        readonly int[,] tab_cua = new int[8, 8];	/* Tablero local */

        /* Controles del formulario */
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.TextBox evento;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox site;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox blancas;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox negras;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox emailblancas;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox emailnegras;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label guid;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label fen;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.PictureBox mesa;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton turnon;
        private System.Windows.Forms.RadioButton turnob;
        private System.Windows.Forms.CheckBox cortob;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox largob;
        private System.Windows.Forms.CheckBox largon;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox corton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox numjug;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox cap;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button inicial;
        private System.Windows.Forms.Button borra;
        private System.Windows.Forms.Button codfen;
        private System.ComponentModel.IContainer components = null;

        public Form5()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs before any drawing, so principal must already be assigned. The board is only
        /// prepared in advanced position mode. Otherwise ReEscala never runs, and dim_escaque stays
        /// 0 while the mouse handlers are still wired.
        /// </summary>
        private void Form5_Load(object sender, EventArgs e)
        {
            if (con_posicion) this.Text = "Empieza una nueva partida"; else this.Text = "Editar los datos de la partida actual";
            // Treats the dialog as cancelled until Ok_Click proves otherwise.
            cancelado = true;
            guid.Text = principal.eti_guid;
            evento.Text = principal.eti_event;
            site.Text = principal.eti_site;
            blancas.Text = principal.eti_white;
            negras.Text = principal.eti_black;
			emailblancas.Text = principal.eti_white_email;
			emailnegras.Text = principal.eti_black_email;
			fen.Text = principal.eti_fen;
            if (principal.AVANZADO && con_posicion)
            {
                ReEscala(); PosicionInicial();
            }
            else
            {
                // Removes the board area on the right. The designer places it at x = 666 with
                // width 482, so a client width of 1155 drops to 659. The editor controls are
                // disabled as well.
                Width -= 496; inicial.Enabled = false; borra.Enabled = false; panel1.Enabled = false;
                cortob.Enabled = false; largob.Enabled = false; corton.Enabled = false; largon.Enabled = false;
                cap.Enabled = false; numjug.Enabled = false; codfen.Enabled = false;
            }

            // En el modo PRINCIPIANTE no se muestran campos desconocidos para los principiantes
            if (!principal.AVANZADO)
            {
                // Moves OK up by the same 340 pixels that the height loses, so it stays at the
                // bottom.
                Height -= 340; ok.Top -= 340;
                guid.Visible = false; evento.Visible = false; site.Visible = false; fen.Visible = false; codfen.Visible = false;
                label1.Visible = false; label2.Visible = false; label7.Visible = false;
                // Order matters here: label3 and blancas hand their old locations to label6 and
                // emailnegras before they are moved themselves. The visible rows shift up into the
                // slots of the hidden ones.
                label6.Location = label3.Location; label5.Location = label2.Location; label4.Location = label1.Location;
                label3.Location = label7.Location; emailnegras.Location = blancas.Location; emailblancas.Location = site.Location;
                negras.Location = evento.Location; blancas.Location = guid.Location;
            }
        }

        private void Form5_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is only policed in advanced position mode. In every other mode the form may
            // always close.
            if (!principal.AVANZADO || !con_posicion)
            {
                return;
            }

            if (cancelado)
            {
                MessageBox.Show("Es imprescindible definir una posición y pulsar el botón OK", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Keeps the form open while OK has not completed.
                e.Cancel = cancelado;
            }
        }

		/// <summary>
		/// Email fields are checked only when they are non-empty, and the position only in advanced
		/// position mode. On any failure nothing is written back to principal. Outside position
		/// mode, fen.Text still holds the value loaded from principal, so it is returned trimmed.
		/// The GUID label is never written back.
		/// </summary>
		private void Ok_Click(object sender, EventArgs e)
		{
			/* Comprobaciones de validación */

			if (emailblancas.Text.Trim().Length > 0)
			{
				if (!Form1.EmailCorrecto(emailblancas.Text.Trim(), "Dirección de correo blancas"))
				{
					return;
				}
			}

			if (emailnegras.Text.Trim().Length > 0)
			{
				if (!Form1.EmailCorrecto(emailnegras.Text.Trim(), "Dirección de correo negras"))
				{
					return;
				}
			}

			if (principal.AVANZADO == true)
			{
				if (con_posicion == true)
				{
					if (CoherenciaPosicion(false) == false)
					{
						// A rejected position leaves no stale FEN behind.
						fen.Text = String.Empty;
						return;
					}
				}
			}

			principal.eti_event = evento.Text.Trim();
			principal.eti_site = site.Text.Trim();
			principal.eti_white = blancas.Text.Trim();
			principal.eti_black = negras.Text.Trim();
			principal.eti_white_email = emailblancas.Text.Trim();
			principal.eti_black_email = emailnegras.Text.Trim();
			principal.eti_fen = fen.Text.Trim();
			// Marks the game as changed since the last save.
			principal.ult_fichero_salvado = false;
			// Cleared before Dispose, so the FormClosing check lets the form go.
			cancelado = false;
			this.Dispose();
		}

        /* Reescalado del tablero físico, el tablero y las piezas */
        private void ReEscala()
        {
            // Fixed square size. The board box becomes 384 + 2*48 + 2 = 482 wide and 384 + 2 = 386
            // high, the board plus two box columns and the border. This matches the designer size.
            dim_escaque = 48;
            porciond.Height = porciond.Width = porcionf.Height = porcionf.Width = dim_escaque;
            medio_escaque = dim_escaque / 2;
            dim_tab = dim_escaque * 8;

            /* Redimensiona el tablero físico: tablero más dos columnas de piezas y el borde */
            mesa.Size = new Size(dim_tab + 2 * dim_escaque + 2, dim_tab + 2);
            // copia and rect are one pixel smaller than mesa in each direction (481 x 385). They
            // are used together by DrawToBitmap.
            copia = new Bitmap(mesa.Width - 1, mesa.Height - 1);
            rect = new Rectangle(0, 0, mesa.Width - 1, mesa.Height - 1);
        }

        /* Establece la posición inicial en el tablero local */
        private void PosicionInicial()
        {
            /* Limpia el tablero */
            for (int i = 0; i < 8; i++) for (int j = 0; j < 8; j++) tab_cua[j, i] = 0;

            /* Dispone las piezas en la posición inicial */
            for (int i = 0; i < 8; i++) tab_cua[i, 1] = 1;
            // Row 6 holds the black pawns (-1). Row 1 above holds the white pawns (+1).
            for (int i = 0; i < 8; i++) tab_cua[i, 6] = -1;
            // White's back rank uses codes 5, 2, 3, 6, 8, 3, 2, 5 from a to h. CoherenciaPosicion
            // later requires 8 on column 4 and 5 on columns 0 and 7 for castling.
            tab_cua[0, 0] = 5; tab_cua[1, 0] = 2; tab_cua[2, 0] = 3; tab_cua[3, 0] = 6; tab_cua[4, 0] = 8; tab_cua[5, 0] = 3; tab_cua[6, 0] = 2; tab_cua[7, 0] = 5;
            // Black's back rank mirrors White's with negated codes on row 7.
            tab_cua[0, 7] = -5; tab_cua[1, 7] = -2; tab_cua[2, 7] = -3; tab_cua[3, 7] = -6; tab_cua[4, 7] = -8; tab_cua[5, 7] = -3; tab_cua[6, 7] = -2; tab_cua[7, 7] = -5;
            // Repaints through Mesa_Paint so the new tab_cua is shown.
            mesa.Refresh();
        }

        /* Se pulsa el botón del ratón */
        private void Mesa_MouseDown(object sender, MouseEventArgs e)
        {
            /* Recuadro de la mesa en el que se ha pulsado */
            int columna = e.X / dim_escaque, fila = 7 - e.Y / dim_escaque;

            // Accepts columns 0..9, which covers the board plus the two box columns. For example,
            // e.X = 400 gives column 400/48 = 8, the white box column.
            if ((columna >= 0 && columna < 8 + 2) && (fila >= 0 && fila < 8))
            {
                RatonPulsado(e.X, e.Y);
            }
        }

        /* Se desplaza el ratón sobre la ventana */
        private void Mesa_MouseMove(object sender, MouseEventArgs e)
        {
            RatonMovido(e.X, e.Y);
        }

        /* Se suelta el botón izquierdo del ratón */
        private void Mesa_MouseUp(object sender, MouseEventArgs e)
        {
            RatonSoltado(e.X, e.Y);
        }

        /* Se dan las ordenes oportunas para dibujar la mesa cuando se requiere redibujado */
        private void Mesa_Paint(object sender, PaintEventArgs e)
        {
            DibujaMesa(e.Graphics);
        }

        /* ========================================================================================== */
        /* Manejo del ratón e imágenes durante el arrastre de las piezas (Solo en edición de posición) */
        /* ========================================================================================== */

        /* Se pulsa el botón izquierdo del ratón en una posición determinada */
        public void RatonPulsado(int ratonx, int ratony)
        {
            // Integer division truncates toward zero, so x from -1 to -47 would still give column
            // 0. The sign is therefore checked first.
            if (ratonx >= 0)
            {
                int columna = ratonx / dim_escaque, fila = 7 - ratony / dim_escaque;

                if (fila >= 0 && fila < 8)
                {
                    if ((columna >= 0) && (columna < 8))
                    {
                        /* Sobre el cuadro de la mesa */
                        if (tab_cua[columna, fila] == 0) return;
                        piezaseleccionada = tab_cua[columna, fila];
                        // The square is emptied before the snapshot below, so copia shows it
                        // without the piece. If the drop misses the board, the piece is gone.
                        tab_cua[columna, fila] = 0;
                    }

                    // Column 8 yields white (positive) codes and column 9 black (negative) ones.
                    // Picking from a box never changes tab_cua, so the boxes supply any number of
                    // pieces.
                    if ((columna >= 8) && (columna < 10))
                    {
                        /* Fuera del tablero */
                        switch (fila)
                        {
                            // Row 7 is the top pixel row, which Caja(g, 0, 16, 0) fills with code
                            // 16 - 8 = 8 and code 0 - 8 = -8. Each case below matches the Caja row
                            // at the same height.
                            case 7:
                                piezaseleccionada = ((columna == 8) ? 8 : -8);
                                break;
                            case 6:
                                piezaseleccionada = ((columna == 8) ? 6 : -6);
                                break;
                            case 5:
                                piezaseleccionada = ((columna == 8) ? 5 : -5);
                                break;
                            case 4:
                                piezaseleccionada = ((columna == 8) ? 3 : -3);
                                break;
                            case 3:
                                piezaseleccionada = ((columna == 8) ? 2 : -2);
                                break;
                            case 2:
                                piezaseleccionada = ((columna == 8) ? 1 : -1);
                                break;
                            case 1:
                                piezaseleccionada = ((columna == 8) ? 4 : -4);
                                break;
                            // Row 0, the bottom box row, has no Caja drawn in it, so a press there
                            // starts no drag.
                            default:
                                return;
                        }
                    }

                    // xa and ya are set to the pressed square's top-left corner so the first
                    // MuestraPieza restores that square. For example, columna 2 and fila 5 give xa
                    // = 96 and ya = (7 - 5) * 48 = 96.
                    arrastrando = true;
                    /* Para el movimiento suave y arrastrado de las piezas por el plano */
                    mesa.Cursor = Cursors.Default;
                    mesa.DrawToBitmap(copia, rect);     // Copia del tablero menos la pieza cogida
                    xa = columna * dim_escaque;
                    ya = (7 - fila) * dim_escaque;
                    MuestraPieza(ratonx, ratony);       // Dibuja la pieza seleccionada sobre el tablero sin pieza
                }
            }
        }

        /* El cursor del ratón se desplaza una posición */
        public void RatonMovido(int ratonx, int ratony)
        {
            // Moves without a press, or after a press on an empty square, draw nothing.
            if (arrastrando)
            {
                MuestraPieza(ratonx, ratony);
            }
        }

        /* Soltado del botón izquierdo del ratón */
        public void RatonSoltado(int ratonx, int ratony)
        {
            if (arrastrando)
            {
                // A drop outside the 8x8 board, including onto a box column, discards the piece.
                int columna = ratonx / dim_escaque, fila = 7 - ratony / dim_escaque;

                arrastrando = false;
                mesa.Cursor = Cursors.Hand;

                // A pointer left of or above the board divides to column 0 or row 7, so its sign is checked.
                if (ratonx >= 0 && ratony >= 0 && (columna >= 0 && columna < 8) && (fila >= 0 && fila < 8))
                {
                    tab_cua[columna, fila] = piezaseleccionada;
                }

                // A full repaint from tab_cua wipes the drag trail drawn by MuestraPieza.
                mesa.Refresh();
            }
        }

        /* ========================================= */
        /* Dibuja el estado del tablero físico (mesa) */
        /* ========================================= */
        private void DibujaMesa(Graphics g)
        {
            int i, j, x, p;
            int posy = dim_tab;
            // Index 0 or 1 into the piece images, used as the square colour. It flips on every
            // square and once more at each row end, so neighbouring rows start with opposite
            // colours: a1 uses image 1 and a2 uses image 0.
            int c = 0;

            try
            {
                /* Tablero y piezas */
                for (i = 0; i < 8; i++)
                {
                    // Turns a row index into a top pixel: row 0 gives 384 - 48 = 336, the bottom
                    // of the board.
                    posy = dim_tab - (i + 1) * dim_escaque;
                    for (j = 0; j < 8; j++)
                    {
                        x = j * dim_escaque;
                        c = 1 - c;
                        g.DrawImage(principal.piezas.Images[c], x, posy, dim_escaque, dim_escaque);

                        p = tab_cua[j, i];
                        if (p != 0)
                        {
                            // Adding 8 maps codes -8..8 onto indicepieza indexes 0..16.
                            g.DrawImage(principal.piezas.Images[principal.indicepieza[p + 8]], x, posy, dim_escaque, dim_escaque);
                        }
                    }
                    c = 1 - c;
                }

                /* Recipientes */
                posy = 0;
                // Each call takes indicepieza indexes, i.e. code + 8, for the white and black box
                // pieces. Rows run from y = 0 downward in the same order as RatonPulsado's switch.
                Caja(g, posy, 16, 0); posy += dim_escaque;
                Caja(g, posy, 14, 2); posy += dim_escaque;
                Caja(g, posy, 13, 3); posy += dim_escaque;
                Caja(g, posy, 11, 5); posy += dim_escaque;
                Caja(g, posy, 10, 6); posy += dim_escaque;
                Caja(g, posy, 9, 7); posy += dim_escaque;
                Caja(g, posy, 12, 4);
            }
            catch
            {
                // Any exception ends this paint silently, and whatever was not yet drawn stays
                // blank.
                return;
            }
        }
        
        /* Para dibujar las cajas de las piezas */
        private void Caja(Graphics g, int posy, int pzb, int pzn)
        {
            // The boxes start right of the board, at x = 8 * 48 = 384.
            int posx = 8 * dim_escaque;
            g.DrawImage(principal.piezas.Images[principal.indicepieza[pzb]], posx, posy, dim_escaque, dim_escaque);
            posx += dim_escaque;
            g.DrawImage(principal.piezas.Images[principal.indicepieza[pzn]], posx, posy, dim_escaque, dim_escaque);
        }

        /* Muestra una pieza en su nueva posición, imitando el desplazamiento por el tablero */
        public void MuestraPieza(int ratonx, int ratony)
        {
            /* Para mostrar la imagen de la posición provisional de la pieza arrastrada */
            Graphics g = mesa.CreateGraphics();

            // Draws outside Paint with its own Graphics, so these pixels last only until the next
            // Refresh. First the area under the previous position is put back from copia.
            porcionf.X = xa - 1; porcionf.Y = ya - 1;
            porciond.X = xa; porciond.Y = ya;
            g.DrawImage(copia, porcionf, porciond, unidades);
            // Centres the piece on the pointer: pointer (200, 150) places it at (176, 126).
            xa = ratonx - medio_escaque;
            ya = ratony - medio_escaque;
            g.DrawImage(principal.piezas.Images[principal.indicepieza[piezaseleccionada + 8]], xa, ya, dim_escaque, dim_escaque);
            g.Dispose();
        }

        /* Fila de una casilla */
        private int FilaCasilla(int i)
        {
            // Square index 0..63 packs as row * 8 + column. For example, 21 gives row 2 and column
            // 5, the same packing as ca in CoherenciaPosicion.
            return i / 8;
        }

        /* Columna de una casilla */
        private int ColumnaCasilla(int i)
        {
            return i % 8;
        }

        /// <summary>
        /// Resets to an empty board, White to move and no castling, and clears the FEN shown.
        /// </summary>
        private void Borra_Click(object sender, EventArgs e)
        {
            Inicio(false);
            TableroVacio();
            fen.Text = String.Empty;
        }

        /// <summary>
        /// que sets all four castling boxes at once. The side to move is always reset to White, and
        /// the en passant and move number fields are emptied.
        /// </summary>
        private void Inicio(bool que)
        {
            turnob.Checked = true;
            cortob.Checked = largob.Checked = corton.Checked = largon.Checked = que;
            cap.Text = String.Empty;
            numjug.Text = String.Empty;
        }

        private void TableroVacio()
        {
            for (int i = 0; i < 8; i++) for (int j = 0; j < 8; j++) tab_cua[j, i] = 0;
            mesa.Refresh();
        }

        /// <summary>
        /// Bit mask passed to CodificaFEN: white short 1, white long 2, black short 4, black long
        /// 8. All checked gives 15.
        /// </summary>
        private int EnroquesMarcados()
        {
            int cre = 0;

            if (cortob.Checked) cre |= 0x01;
            if (largob.Checked) cre |= 0x02;
            if (corton.Checked) cre |= 0x04;
            if (largon.Checked) cre |= 0x08;

            return cre;
        }

        /// <summary>
        /// Returns 0 for empty input and for anything Convert.ToInt32 rejects, instead of throwing.
        /// </summary>
        private int ConvierteEntero(String s)
        {
            if (s.Trim().Length == 0)
                return 0;

            try
            {
                return Convert.ToInt32(s.Trim());
            }
            catch
            {
                return 0;
            }
        }

        /* Comprobación y codificación de la posición */
        private bool CoherenciaPosicion(bool extensa)
        {
            int i, j;
            int numpz;
            int numblancas, numnegras;
            int nj, ca;

            // Número de piezas en el tablero
            numpz = 0;

            // Número de las blancas
            numblancas = 0;

            // Número de las negras
            numnegras = 0;

            // Número primera jugada
            try
            {
                // An empty field means move 1. Non-numeric or overflowing text makes
                // Convert.ToInt32 throw, which reports an error. Zero and negative numbers pass
                // unchanged.
                if (numjug.Text.Trim().Length == 0)
                    nj = 1;
                else
                    nj = Convert.ToInt32(numjug.Text.Trim());
            }
            catch
            {
                MessageBox.Show("Número de la primera jugada incorrecto", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Al paso
            if (cap.Text.Trim().Length == 0)
                ca = 0;
            else
            {
                if (cap.Text.Trim().Length != 2)
                {
                    MessageBox.Show("Casilla al paso incorrecta. Debe ser de la forma c3, h6, etc", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                try
                {
                    // File plus rank times 8: "e6" gives 4 + 5 * 8 = 44. The range check rejects
                    // characters that fall outside 0..63.
                    ca = cap.Text.Trim()[0] - 'a' + (cap.Text.Trim()[1] - '1') * 8;
                    if (ca < 0 || ca > 63)
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Debe ser de la forma c3, h6, etc", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
                catch
                {
                    MessageBox.Show("Casilla al paso incorrecta. Debe ser de la forma c3, h6, etc", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                /* Comprobación de coherencia del al paso */
                if (turnob.Checked)
                {
                    // With White to move, the square must be on the sixth rank (ca / 8 == 5). For
                    // e6 = 44, the black pawn must stand on row 4 of column 4.
                    if (ca / 8 != 5)
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Debe ser de la forma c6, h6, etc", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }

                    // Ese peón debe estar en el tablero
                    if (tab_cua[ca % 8, 4] != -1)
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Falta el peón negro que movió", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
                else
                {
                    // With Black to move, the square must be on the third rank, and a white pawn
                    // must stand on row 3 of that file.
                    if (ca / 8 != 2)
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Debe ser de la forma c3, h3, etc", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                    // Ese peón debe estar en el tablero
                    if (tab_cua[ca % 8, 3] != 1)
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Falta el peón blanco que movió", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
            }

            /* Comprobación de coherencia avanzada del al paso: debe haber un peón que pueda hacer la captura */
            if (extensa && numpz > 2)
            {
                if (ca / 8 == 3)
                {
                    if (!(((ca % 8) > 0 && tab_cua[(ca % 8) - 1, 4] == -1) || ((ca % 8) < 7 && tab_cua[(ca % 8) + 1, 4] == -1)))
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Falta el peón que puede hacer la captura", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
                else if (ca / 8 == 6)
                {
                    if (!(((ca % 8) > 0 && tab_cua[(ca % 8) - 1, 5] == 1) || ((ca % 8) < 7 && tab_cua[(ca % 8) + 1, 5] == 1)))
                    {
                        MessageBox.Show("Casilla al paso incorrecta. Falta el peón que puede hacer la captura", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }
                }
            }

            /* Comprobaciones finales del tablero respecto de las cuentas y reyes */
            for (i = 0; i < 8; i++)
            {
                // numpz counts every occupied square. A king is counted for code 8 or 7 (white)
                // and -8 or -7 (black), so exactly one of each must be present.
                for (j = 0; j < 8; j++)
                {
                    if (tab_cua[j, i] != 0)
                        numpz++;
                    if (tab_cua[j, i] == 8 || tab_cua[j, i] == 7)
                        numblancas++;
                    if (tab_cua[j, i] == -8 || tab_cua[j, i] == -7)
                        numnegras++;
                }
            }

            // Comprobaciones Rey
            if (numblancas == 0)
            {
                MessageBox.Show("Fata el rey blanco", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (numblancas > 1)
            {
                MessageBox.Show("Hay más de un rey blanco", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (numnegras == 0)
            {
                MessageBox.Show("Falta el rey negro", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (numnegras > 1)
            {
                MessageBox.Show("Hay más de un rey negro", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Enroques blancos Rey / Torres incoherentes
            if (cortob.Checked && (tab_cua[4, 0] != 8 || tab_cua[7, 0] != 5))
            {
                MessageBox.Show("No es posible el enroque corto blancas", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (largob.Checked && (tab_cua[4, 0] != 8 || tab_cua[0, 0] != 5))
            {
                MessageBox.Show("No es posible el enroque largo blancas", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Enroques negros Rey / Torres incoherentes
            if (corton.Checked && (tab_cua[4, 7] != -8 || tab_cua[7, 7] != -5))
            {
                MessageBox.Show("No es posible el enroque corto negras", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (largon.Checked && (tab_cua[4, 7] != -8 || tab_cua[0, 7] != -5))
            {
                MessageBox.Show("No es posible el enroque largo negras", "Posición", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            /* COD. FEN POSICIÓN */
            fen.Text = principal.CodificaFEN(tab_cua, ((turnob.Checked) ? 0 : 1), EnroquesMarcados(), ca, nj);
            return true;
        }

        /// <summary>
        /// Rebuilds the FEN on demand, and clears it when the position is rejected.
        /// </summary>
        private void Codfen_Click(object sender, EventArgs e)
        {
            if (CoherenciaPosicion(false) == false)
                fen.Text = String.Empty;
        }
        /// <summary>
        /// Turns all castling rights on and sets the starting position before encoding it, so the
        /// shown FEN matches that setup.
        /// </summary>
        private void Inicial_Click(object sender, EventArgs e)
        {
            Inicio(true); PosicionInicial();
            if (CoherenciaPosicion(false) == false)
                fen.Text = String.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The board box sits at x = 666 with size 482 x 386, and that right-hand
        /// strip is what Load removes outside position mode. The castling boxes and the White turn
        /// start checked.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form5));
            this.ok = new System.Windows.Forms.Button();
            this.evento = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.site = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.blancas = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.negras = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.emailblancas = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.emailnegras = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.guid = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.fen = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.mesa = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.turnon = new System.Windows.Forms.RadioButton();
            this.turnob = new System.Windows.Forms.RadioButton();
            this.cortob = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.largob = new System.Windows.Forms.CheckBox();
            this.largon = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.corton = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.numjug = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.cap = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.inicial = new System.Windows.Forms.Button();
            this.borra = new System.Windows.Forms.Button();
            this.codfen = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.mesa)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ok
            // 
            this.ok.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ok.ForeColor = System.Drawing.Color.Blue;
            this.ok.Location = new System.Drawing.Point(577, 471);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 32);
            this.ok.TabIndex = 18;
            this.ok.Tag = "";
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.Ok_Click);
            // 
            // evento
            // 
            this.evento.Location = new System.Drawing.Point(161, 41);
            this.evento.Name = "evento";
            this.evento.Size = new System.Drawing.Size(491, 22);
            this.evento.TabIndex = 1;
            this.evento.Tag = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 17);
            this.label1.TabIndex = 12;
            this.label1.Text = "Evento";
            // 
            // site
            // 
            this.site.Location = new System.Drawing.Point(161, 69);
            this.site.Name = "site";
            this.site.Size = new System.Drawing.Size(491, 22);
            this.site.TabIndex = 2;
            this.site.Tag = "";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 17);
            this.label2.TabIndex = 15;
            this.label2.Text = "Site";
            // 
            // blancas
            // 
            this.blancas.Location = new System.Drawing.Point(161, 97);
            this.blancas.Name = "blancas";
            this.blancas.Size = new System.Drawing.Size(491, 22);
            this.blancas.TabIndex = 3;
            this.blancas.Tag = "";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 97);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 17);
            this.label3.TabIndex = 17;
            this.label3.Text = "Blancas";
            // 
            // negras
            // 
            this.negras.Location = new System.Drawing.Point(161, 125);
            this.negras.Name = "negras";
            this.negras.Size = new System.Drawing.Size(491, 22);
            this.negras.TabIndex = 4;
            this.negras.Tag = "";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 125);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 17);
            this.label4.TabIndex = 19;
            this.label4.Text = "Negras";
            // 
            // emailblancas
            // 
            this.emailblancas.Location = new System.Drawing.Point(161, 153);
            this.emailblancas.Name = "emailblancas";
            this.emailblancas.Size = new System.Drawing.Size(491, 22);
            this.emailblancas.TabIndex = 5;
            this.emailblancas.Tag = "";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 153);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(95, 17);
            this.label5.TabIndex = 21;
            this.label5.Text = "Email blancas";
            // 
            // emailnegras
            // 
            this.emailnegras.Location = new System.Drawing.Point(161, 181);
            this.emailnegras.Name = "emailnegras";
            this.emailnegras.Size = new System.Drawing.Size(491, 22);
            this.emailnegras.TabIndex = 6;
            this.emailnegras.Tag = "";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 181);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(90, 17);
            this.label6.TabIndex = 23;
            this.label6.Text = "Email negras";
            // 
            // guid
            // 
            this.guid.BackColor = System.Drawing.Color.White;
            this.guid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.guid.Location = new System.Drawing.Point(161, 9);
            this.guid.Name = "guid";
            this.guid.Size = new System.Drawing.Size(491, 22);
            this.guid.TabIndex = 25;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(13, 9);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(42, 17);
            this.label7.TabIndex = 26;
            this.label7.Text = "GUID";
            // 
            // fen
            // 
            this.fen.BackColor = System.Drawing.Color.White;
            this.fen.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fen.Location = new System.Drawing.Point(83, 365);
            this.fen.Name = "fen";
            this.fen.Size = new System.Drawing.Size(537, 26);
            this.fen.TabIndex = 27;
            this.fen.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 365);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(35, 17);
            this.label9.TabIndex = 28;
            this.label9.Text = "FEN";
            // 
            // mesa
            // 
            this.mesa.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mesa.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.mesa.Location = new System.Drawing.Point(666, 5);
            this.mesa.Name = "mesa";
            this.mesa.Size = new System.Drawing.Size(482, 386);
            this.mesa.TabIndex = 29;
            this.mesa.TabStop = false;
            this.mesa.Paint += new System.Windows.Forms.PaintEventHandler(this.Mesa_Paint);
            this.mesa.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Mesa_MouseDown);
            this.mesa.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Mesa_MouseMove);
            this.mesa.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Mesa_MouseUp);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.turnon);
            this.panel1.Controls.Add(this.turnob);
            this.panel1.Location = new System.Drawing.Point(886, 396);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(220, 35);
            this.panel1.TabIndex = 31;
            // 
            // turnon
            // 
            this.turnon.AutoSize = true;
            this.turnon.Location = new System.Drawing.Point(108, 4);
            this.turnon.Name = "turnon";
            this.turnon.Size = new System.Drawing.Size(75, 21);
            this.turnon.TabIndex = 10;
            this.turnon.Text = "Negras";
            this.turnon.UseVisualStyleBackColor = true;
            // 
            // turnob
            // 
            this.turnob.AutoSize = true;
            this.turnob.Checked = true;
            this.turnob.Location = new System.Drawing.Point(5, 4);
            this.turnob.Name = "turnob";
            this.turnob.Size = new System.Drawing.Size(79, 21);
            this.turnob.TabIndex = 9;
            this.turnob.TabStop = true;
            this.turnob.Text = "Blancas";
            this.turnob.UseVisualStyleBackColor = true;
            // 
            // cortob
            // 
            this.cortob.AutoSize = true;
            this.cortob.Checked = true;
            this.cortob.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cortob.Location = new System.Drawing.Point(768, 452);
            this.cortob.Name = "cortob";
            this.cortob.Size = new System.Drawing.Size(57, 21);
            this.cortob.TabIndex = 11;
            this.cortob.Text = "O-O";
            this.cortob.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(679, 452);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 17);
            this.label8.TabIndex = 33;
            this.label8.Text = "Blancas";
            // 
            // largob
            // 
            this.largob.AutoSize = true;
            this.largob.Checked = true;
            this.largob.CheckState = System.Windows.Forms.CheckState.Checked;
            this.largob.Location = new System.Drawing.Point(837, 452);
            this.largob.Name = "largob";
            this.largob.Size = new System.Drawing.Size(73, 21);
            this.largob.TabIndex = 12;
            this.largob.Text = "O-O-O";
            this.largob.UseVisualStyleBackColor = true;
            // 
            // largon
            // 
            this.largon.AutoSize = true;
            this.largon.Checked = true;
            this.largon.CheckState = System.Windows.Forms.CheckState.Checked;
            this.largon.Location = new System.Drawing.Point(837, 478);
            this.largon.Name = "largon";
            this.largon.Size = new System.Drawing.Size(73, 21);
            this.largon.TabIndex = 14;
            this.largon.Text = "O-O-O";
            this.largon.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(679, 478);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(54, 17);
            this.label10.TabIndex = 36;
            this.label10.Text = "Negras";
            // 
            // corton
            // 
            this.corton.AutoSize = true;
            this.corton.Checked = true;
            this.corton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.corton.Location = new System.Drawing.Point(768, 478);
            this.corton.Name = "corton";
            this.corton.Size = new System.Drawing.Size(57, 21);
            this.corton.TabIndex = 13;
            this.corton.Text = "O-O";
            this.corton.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(936, 478);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(115, 17);
            this.label11.TabIndex = 41;
            this.label11.Text = "# primera jugada";
            // 
            // numjug
            // 
            this.numjug.Location = new System.Drawing.Point(1097, 475);
            this.numjug.Name = "numjug";
            this.numjug.Size = new System.Drawing.Size(36, 22);
            this.numjug.TabIndex = 16;
            this.numjug.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(936, 452);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(99, 17);
            this.label12.TabIndex = 40;
            this.label12.Text = "Casilla al paso";
            // 
            // cap
            // 
            this.cap.Location = new System.Drawing.Point(1097, 452);
            this.cap.Name = "cap";
            this.cap.Size = new System.Drawing.Size(36, 22);
            this.cap.TabIndex = 15;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(770, 405);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(115, 17);
            this.label13.TabIndex = 42;
            this.label13.Text = "Turno";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // inicial
            // 
            this.inicial.Image = ((System.Drawing.Image)(resources.GetObject("inicial.Image")));
            this.inicial.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.inicial.Location = new System.Drawing.Point(666, 396);
            this.inicial.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.inicial.Name = "inicial";
            this.inicial.Size = new System.Drawing.Size(26, 26);
            this.inicial.TabIndex = 7;
            this.inicial.Click += new System.EventHandler(this.Inicial_Click);
            // 
            // borra
            // 
            this.borra.Image = ((System.Drawing.Image)(resources.GetObject("borra.Image")));
            this.borra.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.borra.Location = new System.Drawing.Point(698, 396);
            this.borra.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.borra.Name = "borra";
            this.borra.Size = new System.Drawing.Size(26, 26);
            this.borra.TabIndex = 8;
            this.borra.Click += new System.EventHandler(this.Borra_Click);
            // 
            // codfen
            // 
            this.codfen.Image = ((System.Drawing.Image)(resources.GetObject("codfen.Image")));
            this.codfen.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.codfen.Location = new System.Drawing.Point(626, 365);
            this.codfen.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.codfen.Name = "codfen";
            this.codfen.Size = new System.Drawing.Size(26, 26);
            this.codfen.TabIndex = 17;
            this.codfen.Click += new System.EventHandler(this.Codfen_Click);
            // 
            // Form5
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1155, 509);
            this.Controls.Add(this.codfen);
            this.Controls.Add(this.borra);
            this.Controls.Add(this.inicial);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.numjug);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.cap);
            this.Controls.Add(this.largon);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.corton);
            this.Controls.Add(this.largob);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.cortob);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.mesa);
            this.Controls.Add(this.fen);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.guid);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.emailnegras);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.emailblancas);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.negras);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.blancas);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.site);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.evento);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Form5";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Datos";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form5_FormClosing);
            this.Load += new System.EventHandler(this.Form5_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mesa)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
