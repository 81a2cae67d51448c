using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using static Dragon.Tests.Guion;

namespace Dragon.Tests
{
    public class PCaPCTests
    {
        /// <summary>
        /// Linux's unshare from the C library; it changes the namespaces of the calling thread and
        /// returns 0 on success, -1 with errno set otherwise.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        static extern int unshare(int flags);

        /// <summary>
        /// Puts this thread, and the threads it starts, in a network namespace of its own with
        /// loopback alone, so that this machine's address, found as the program finds it, is
        /// 127.0.0.1 and no traffic leaves loopback.
        /// </summary>
        static void SoloBucleLocal()
        {
            new Control().Dispose();    // opens the X display while still in the machine's network namespace
            // Creating a network namespace needs privilege; a non-zero result fails the test here,
            // before any socket is opened.
            Assert.Equal(0, unshare(0x40000000));   // CLONE_NEWNET
            // A new network namespace starts with loopback down, so the ip command brings it up,
            // run as a child process that inherits the namespace.
            Process ip = Process.Start(new ProcessStartInfo("ip", "link set lo up") { UseShellExecute = false });
            ip.WaitForExit();
            Assert.Equal(0, ip.ExitCode);
        }

        [Fact]
        public void DosProgramasSeEnlazanHablanHacenPingYSeDesconectan()
        {
            // The port is chosen before SoloBucleLocal, in the machine's namespace; the new
            // namespace has no listeners, so it is free there too.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Ejecuta(() =>
            {
                SoloBucleLocal();
                Form1 anfitrion = new Form1(), invitado = new Form1();
                anfitrion.Show();
                invitado.Show();
                // Host role on the chosen port; its ok is expected to copy the link details to the
                // clipboard.
                using (Guion guion = new Guion().Con<ConexionPCaPC>(c =>
                {
                    Campo<RadioButton>(c, "servidor").Checked = true;
                    Texto(c, "puerto", puerto);
                    Pulsa(c, "ok");
                }))
                    Pulsa(anfitrion, "conectar");
                // The clipboard holds a tag, the port padded to five digits and the address: port
                // 8080 would give ServidorLocalDragon:08080:127.0.0.1.
                Assert.Equal("ServidorLocalDragon:" + puerto.PadLeft(5, '0') + ":127.0.0.1", Clipboard.GetText());
                // The guest's dialog reads the host's port and address from the clipboard.
                using (Guion guion = new Guion().Con<ConexionPCaPC>(c => Pulsa(c, "ok")))
                {
                    Pulsa(invitado, "conectar");
                    anfitrion.Enabled = true;   // one thread holds both programs here, and a dialog disables all its windows
                    // The link comes up asynchronously, so the test waits for both send buttons;
                    // the guest then holds the port unpadded.
                    Espera(() => Campo<Button>(anfitrion, "enviar").Enabled && Campo<Button>(invitado, "enviar").Enabled, 20);
                    Assert.Equal(puerto, invitado.pcpcapcpuerto);

                    // A semicolon and a non-ASCII letter must come through unchanged, shown in the
                    // guest's log after "Recibido: ".
                    Texto(anfitrion, "mensaje", "hola; ¿juegas?");
                    Pulsa(anfitrion, "enviar");
                    ListBox registro = Campo<ListBox>(invitado, "registro");
                    Espera(() => registro.Items.Contains("Recibido: hola; ¿juegas?"), 10);

                    // The ping's result is the last log line starting with "Ping: ", after which
                    // the guest's light is expected lime green.
                    Pulsa(invitado, "ping");
                    Espera(() => registro.Items.Count > 0 && registro.Items[registro.Items.Count - 1].ToString().StartsWith("Ping: "), 10);
                    Assert.Equal(Color.LimeGreen, Campo<Label>(invitado, "luz").BackColor);

                    // Closing the host's window closes the link on both sides.
                    anfitrion.Close();
                    // pcapc turning null on each form marks the end of its side of the link; the
                    // guest gets up to 20 s to notice.
                    Espera(() => anfitrion.pcapc == null && invitado.pcapc == null, 20);
                    Assert.Equal("Sin conexión PC a PC", Campo<Label>(invitado, "estado").Text);
                }
            });
        }

        [Fact]
        public void ConexionFallidaSeAvisaYVuelveASinConexion()
        {
            Ejecuta(() =>
            {
                SoloBucleLocal();
                // The host's port is taken on this machine's address; nothing listens on the guest's.
                TcpListener ocupado = new TcpListener(IPAddress.Loopback, 0), libre = new TcpListener(IPAddress.Loopback, 0);
                ocupado.Start();
                libre.Start();
                // Stopping libre right after binding leaves a port that nothing listens on, so the
                // guest's connect is refused.
                string puerto = ((IPEndPoint)ocupado.LocalEndpoint).Port.ToString(), cerrado = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
                libre.Stop();
                Form1 principal = new Form1();
                principal.Show();
                // The dialog runs first as host on the taken port, then as guest on the closed
                // one; a fresh Guion each round starts Mensajes empty.
                foreach (bool servidor in new[] { true, false })
                {
                    using (Guion guion = new Guion().Con<ConexionPCaPC>(c =>
                    {
                        Campo<RadioButton>(c, servidor ? "servidor" : "cliente").Checked = true;
                        Texto(c, "ipremota", "127.0.0.1");
                        Texto(c, "puerto", servidor ? puerto : cerrado);
                        Pulsa(c, "ok");
                    }))
                    {
                        Pulsa(principal, "conectar");
                        // Each failure is expected to reset pcapc to null and show one message box
                        // whose title names the failing role.
                        Espera(() => principal.pcapc == null, 10);
                        Assert.Single(guion.Mensajes);
                        Assert.StartsWith(servidor ? "Servidor PC a PC: " : "PC a PC: ", guion.Mensajes[0]);
                    }
                    Assert.Equal("Sin conexión PC a PC", Campo<Label>(principal, "estado").Text);
                }
                ocupado.Stop();
            });
        }

        [Fact]
        public void ConexionRechazaPuertosFueraDeRango()
        {
            // No link is ever opened here, so the test runs without a network namespace.
            Ejecuta(() =>
            {
                Form1 principal = new Form1();
                principal.Show();
                using (Guion guion = new Guion().Con<ConexionPCaPC>(c =>
                {
                    // All three values are tried in the same dialog, which stays open after each
                    // refusal; the messages leave 1025 to 65535 as the accepted range.
                    foreach (string puerto in new[] { "", "1024", "65536" })
                    {
                        Texto(c, "puerto", puerto);
                        Pulsa(c, "ok");
                    }
                    c.Close();
                }))
                {
                    Pulsa(principal, "conectar");
                    Assert.Equal(new[] { "Conexión PC a PC: El número de puerto es imprescindible", "Conexión PC a PC: El número de puerto ha de ser mayor que 1024",
                        "Conexión PC a PC: El número de puerto ha de ser inferior a 65536" }, guion.Mensajes);
                }
                // Refused ports and the final Close leave no link object behind.
                Assert.Null(principal.pcapc);
            });
        }
    }
}
