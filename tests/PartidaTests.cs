/*
 * Covers creating and editing a game through the Form5 dialog and choosing a promotion in Form2,
 * checking the FEN, PGN text, guid and status that Form1 holds afterwards. Form5 opens from the
 * new-game and game-data commands; in advanced mode its position is built by simulated mouse drags
 * from the trays, while in beginner mode the dialog is narrower and the game gets no FEN. Guion
 * steps fill the dialogs, and refused input shows as message boxes while the dialog stays open.
 */
using System.Windows.Forms;
using Xunit;
using static Dragon.Tests.Guion;

namespace Dragon.Tests
{
    public class PartidaTests
    {
        [Fact]
        public void NuevaPartidaEnModoAvanzadoDaLaPosicionInicial()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1();
                principal.Show();
                string guid = principal.eti_guid;
                // The menu item turns on advanced mode, so the new game below is expected to carry
                // SetUp and FEN tags.
                Pulsa(principal, "modoavanzado");
                Assert.True(principal.AVANZADO);
                // Only the white name is set; ok is expected to start a new game with a new guid
                // and the standard starting FEN.
                using (Guion guion = new Guion().Con<Form5>(f => { Texto(f, "blancas", "Ana"); Pulsa(f, "ok"); }))
                    Pulsa(principal, "nuevapartida");
                // The main window was disabled while the modal dialog was open and must be enabled
                // again once it closes.
                Assert.True(principal.Enabled, "la ventana principal vuelve a estar activa");
                Assert.NotEqual(guid, principal.eti_guid);
                Assert.Equal("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1", principal.eti_fen);
                string pgn = Campo<TextBox>(principal, "partida").Text;
                Assert.Contains("[White \"Ana\"]", pgn);
                // The tags are separated by CRLF, and the starting position is written out even
                // though it is the standard one.
                Assert.Contains("[SetUp \"1\"]\r\n[FEN \"rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1\"]", pgn);
            });
        }

        /* Drags a piece between squares of the board (columns 8 and 9 are the trays) */
        static void Arrastra(Form5 f, int columna, int fila, int acolumna, int afila)
        {
            // Each square is 48 pixels and the mouse goes to its centre; rows count up from the
            // bottom, so e1 (column 4, row 0) is pressed at (216, 360).
            f.RatonPulsado(columna * 48 + 24, (7 - fila) * 48 + 24);
            f.RatonSoltado(acolumna * 48 + 24, (7 - afila) * 48 + 24);
        }

        [Fact]
        public void PosicionArrastradaConDragonTurnoNegroYAlPaso()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1 { AVANZADO = true };
                principal.Show();
                using (new Guion().Con<Form5>(f =>
                {
                    // borra empties the board before pieces are dragged from the trays.
                    Pulsa(f, "borra");
                    Arrastra(f, 8, 7, 4, 0);    // rey blanco a e1
                    Arrastra(f, 9, 7, 4, 7);    // rey negro a e8
                    Arrastra(f, 8, 2, 4, 3);    // peón blanco a e4
                    Arrastra(f, 8, 1, 3, 0);    // dragón blanco a d1
                    Arrastra(f, 9, 1, 2, 5);    // dragón negro a c6
                    // Dragging a piece that is already on the board moves it, leaving c6 empty.
                    Arrastra(f, 2, 5, 2, 6);    // y de c6 a c7
                    // Black to move, e3 as the en passant square and move 12 fill the last FEN
                    // fields; the halfmove clock stays 0.
                    Campo<RadioButton>(f, "turnon").Checked = true;
                    Texto(f, "cap", "e3");
                    Texto(f, "numjug", "12");
                    Pulsa(f, "ok");
                }))
                    Pulsa(principal, "nuevapartida");
                // The dragon is written D for white and d for black, ranks from the eighth down;
                // castling shows as -.
                Assert.Equal("4k3/2d5/8/8/4P3/8/8/3DK3 b - e3 0 12", principal.eti_fen);
            });
        }

        [Fact]
        public void DatosRechazaPosicionSinReyYCorreoMalFormado()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1 { AVANZADO = true };
                principal.Show();
                using (Guion guion = new Guion().Con<Form5>(f =>
                {
                    // A board without kings is refused and the dialog stays visible; inicial
                    // restores the start position, so only the malformed address blocks the next
                    // ok.
                    Pulsa(f, "borra");
                    Pulsa(f, "ok");
                    Assert.True(f.Visible);
                    Pulsa(f, "inicial");
                    Texto(f, "emailnegras", "luis@");
                    Pulsa(f, "ok");
                    Assert.True(f.Visible);
                    Texto(f, "emailnegras", "luis@example.org");
                    Pulsa(f, "ok");
                }))
                {
                    Pulsa(principal, "nuevapartida");
                    Assert.Equal(new[] { "Posición: Fata el rey blanco", "Dirección de correo negras: La dirección de correo luis@ no es correcta" }, guion.Mensajes);
                }
                // Only the third ok closes the dialog, so the valid address is the one that
                // reaches Form1.
                Assert.Equal("luis@example.org", principal.eti_black_email);
            });
        }

        [Fact]
        public void EditaLosDatosDeLaPartidaEnModoPrincipiante()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1();
                principal.Show();
                string guid = principal.eti_guid;
                int ancho = 0;
                // The width is read while the dialog is open; beginner mode keeps it under 700
                // pixels.
                using (new Guion().Con<Form5>(f => { ancho = f.Width; Texto(f, "negras", "Luis"); Pulsa(f, "ok"); }))
                    Pulsa(principal, "datospartida");
                Assert.True(ancho < 700, "diálogo estrecho en modo principiante");
                // Editing the data keeps the same game: the guid is unchanged, no FEN is set and
                // the PGN gets no FEN tag.
                Assert.Equal(guid, principal.eti_guid);
                Assert.Equal("", principal.eti_fen);
                Assert.Contains("[Black \"Luis\"]", Campo<TextBox>(principal, "partida").Text);
                Assert.DoesNotContain("FEN", Campo<TextBox>(principal, "partida").Text);
            });
        }

        [Fact]
        public void CoronaCadaBandoSinPoderCerrarSinEleccion()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1();
                principal.Show();
                using (new Guion().Con<Form2>(f =>
                {
                    // Form2 refuses to close until a piece is chosen, so after Close it must still
                    // be visible and not disposed.
                    f.Close();
                    Assert.True(f.Visible && !f.IsDisposed, "cerrar sin elegir se rechaza");
                    Pulsa(f, "dama");
                }))
                    Pulsa(principal, "coronarpeon");
                // The choice is kept as a signed number: this first promotion counts as white's,
                // and the queen is 6.
                Assert.Equal(6, principal.piezacoronada);
                Assert.Equal("Pieza coronada: dama (blancas)", Campo<Label>(principal, "estado").Text);
                // A FEN with black to move makes the next promotion black's, kept negative, so the
                // black dragon is -4.
                principal.eti_fen = "4k3/8/8/8/8/8/8/4K3 b - - 0 1";
                using (new Guion().Con<Form2>(f => Pulsa(f, "dragon")))
                    Pulsa(principal, "coronarpeon");
                Assert.Equal(-4, principal.piezacoronada);
                Assert.Equal("Pieza coronada: dragón (negras)", Campo<Label>(principal, "estado").Text);
            });
        }
    }
}
