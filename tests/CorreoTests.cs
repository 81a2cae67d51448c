/*
 * Drives the e-mail preferences and the send-by-mail command of Form1 through their dialogs, each
 * test inside Guion.Ejecuta so the configuration starts empty under Carpeta. Each test shows a
 * Form1, queues with Guion what to do in each dialog as it opens, then clicks the menu item. The
 * asserts after the click rely on it returning only once the modal dialogs have closed. Message
 * boxes are closed as they open and kept in Mensajes as "title: text". One test sends to a local
 * SMTP server run as a python3 process and checks the mail in that server's output.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using static Dragon.Tests.Guion;

namespace Dragon.Tests
{
    public class CorreoTests
    {
        [Fact]
        public void PreferenciasSeGuardanYSeLeenAlArrancar()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1 { AVANZADO = true };
                principal.Show();
                // The step leaves guardar unchecked, so the password typed is not expected back
                // from the configuration saved here, as the mi_clave check below shows.
                using (new Guion().Con<Form3>(f =>
                {
                    Campo<CheckBox>(f, "salvartrasemail").Checked = true;
                    Texto(f, "email", "yo@example.org");
                    Texto(f, "servidor", "smtp.example.org");
                    Campo<CheckBox>(f, "ssl").Checked = false;
                    Texto(f, "puerto", "2525");
                    Texto(f, "clave", "secreta");
                    Campo<CheckBox>(f, "guardar").Checked = false;
                    Pulsa(f, "ok");
                }))
                    Pulsa(principal, "preferencias");
                // A second Form1 reads its settings from the configuration under Carpeta;
                // mi_usuario is expected to equal the e-mail address, and mi_clave to be empty.
                Form1 otra = new Form1();
                Assert.True(otra.AVANZADO);
                Assert.True(otra.salvartrasemail);
                Assert.Equal(new object[] { "yo@example.org", "smtp.example.org", false, 2525, "yo@example.org", "", principal.senda_favorita },
                    new object[] { otra.mi_email, otra.mi_servidor, otra.mi_ssl, otra.mi_puerto, otra.mi_usuario, otra.mi_clave, otra.senda_favorita });
                // Saving again through SalvaCFG(true) is expected to make the password readable by
                // a fresh Form1, unlike the save made from the dialog.
                principal.SalvaCFG(true);
                Assert.Equal("secreta", new Form1().mi_clave);
            });
        }

        [Fact]
        public void PreferenciasRechazanCorreoVacioYPuertoNoNumerico()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1();
                principal.Show();
                // Both oks happen in one visit to Form3: the first lacks an e-mail, the second has
                // a port that is not a number. Each opens a message box that the timer closes, and
                // the dialog stays open until f.Close() cancels it.
                using (Guion guion = new Guion().Con<Form3>(f =>
                {
                    Texto(f, "servidor", "smtp.example.org");
                    Pulsa(f, "ok");
                    Texto(f, "email", "yo@example.org");
                    Texto(f, "puerto", "abc");
                    Pulsa(f, "ok");
                    f.Close();
                }))
                {
                    Pulsa(principal, "preferencias");
                    Assert.Equal(2, guion.Mensajes.Count);
                    Assert.Equal("Datos incorrectos: El correo no puede estar vacío", guion.Mensajes[0]);
                    Assert.StartsWith("Datos incorrectos: ", guion.Mensajes[1]);
                }
                // Cancelling leaves the e-mail unset and writes no configuration, so Dragon.cfg
                // under Carpeta must not exist.
                Assert.True(principal.frmdatosemail_cancelar);
                Assert.Equal("", principal.mi_email);
                Assert.False(File.Exists(Path.Combine(Carpeta, "Dragon", "Dragon.cfg")));
            });
        }

        [Fact]
        public void EnviaLaPartidaPorCorreoYLaSalva()
        {
            // Binding port 0 lets the system choose a free port; the listener is stopped at once
            // so the SMTP server can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // -u keeps the server's output unbuffered; the mail it receives is read from that
            // output after the test.
            Process servidor = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + puerto) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // The server needs time to start, so Espera retries a TCP connect for up to 20 s
                // before the window part begins.
                Espera(() => { try { new TcpClient("127.0.0.1", puerto).Close(); return true; } catch (SocketException) { return false; } }, 20);
                Ejecuta(() =>
                {
                    // The sender's address is also black's and white is Ana, so the mail is
                    // expected to reach Ana alone; the saved game is expected at
                    // Carpeta/<eti_guid>.pgn.
                    Form1 principal = new Form1 { mi_email = "yo@example.org", mi_servidor = "127.0.0.1", mi_puerto = puerto, mi_ssl = false, salvartrasemail = true, senda_favorita = Carpeta + Path.DirectorySeparatorChar };
                    principal.eti_white = "Ana";
                    principal.eti_white_email = "ana@example.org";
                    principal.eti_black_email = "yo@example.org";
                    principal.Show();
                    // Form3 asks for the password, then Form4 for the text of the mail; no message
                    // box may open during the send.
                    using (Guion guion = new Guion()
                        .Con<Form3>(f => { Texto(f, "clave", "secreta"); Pulsa(f, "ok"); })
                        .Con<Form4>(f => { Texto(f, "texto", "Te toca mover"); Pulsa(f, "ok"); }))
                    {
                        Pulsa(principal, "enviarcorreo");
                        Assert.Empty(guion.Mensajes);
                    }
                    string pgn = File.ReadAllText(Path.Combine(Carpeta, principal.eti_guid + ".pgn"));
                    Assert.Contains("[White \"Ana\"]", pgn);
                    Assert.True(principal.ult_fichero_salvado);
                });
            }
            finally
            {
                // Killing the server ends its output stream, so ReadToEnd below can return; it
                // sits in finally so the process is stopped even when the test fails.
                servidor.Kill();
            }
            string recibido = servidor.StandardOutput.ReadToEnd();
            Assert.Contains("ana@example.org", recibido);
            // The multiline pattern requires the To header to hold Ana's address alone, not the
            // sender's own address that black also has.
            Assert.Matches("(?m)^To: ana@example.org\r?$", recibido);
            Assert.Contains("Te toca mover", recibido);
            Assert.Contains("[White \"Ana\"]", recibido);
        }

        [Fact]
        public void SinCorreosOCanceladoNoSeEnvia()
        {
            Ejecuta(() =>
            {
                Form1 principal = new Form1 { mi_servidor = "127.0.0.1", mi_puerto = 1 };
                principal.Show();
                // Form3 is closed without an answer, which cancels the send, so the Form4 step is
                // never reached.
                using (Guion guion = new Guion().Con<Form3>(f => f.Close()).Con<Form4>(f => Pulsa(f, "ok")))
                {
                    Pulsa(principal, "enviarcorreo");
                    // With no player e-mail set, the first click stops at a message box before any
                    // dialog opens, leaving both steps queued.
                    Assert.Equal(new[] { "Enviar por correo: La partida no tiene el correo de ningún jugador" }, guion.Mensajes);
                    Assert.Equal(2, guion.Pendientes);
                    principal.eti_black_email = "luis@example.org";
                    // Once black has an address, the click opens Form3, whose step closes it; one
                    // step stays pending and no new message appears.
                    Pulsa(principal, "enviarcorreo");
                    Assert.Single(guion.Mensajes);
                    Assert.Equal(1, guion.Pendientes);
                }
                Assert.True(principal.frmdatosemail_cancelar);
            });
        }
    }
}
