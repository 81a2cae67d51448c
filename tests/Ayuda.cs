using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dragon.Tests
{
    /// <summary>
    /// Runs a test on its own STA thread, as Main runs the program, with the configuration in a
    /// fresh folder, and answers the dialogs that open modally while it runs.
    /// </summary>
    public sealed class Guion : IDisposable
    {
        public static readonly string Carpeta = Path.Combine(Path.GetTempPath(), "dragon-tests");

        /* "título: texto" of each message box, closed as it opens */
        public readonly List<string> Mensajes = new List<string>();
        readonly Queue<KeyValuePair<Type, Action<Form>>> pasos = new Queue<KeyValuePair<Type, Action<Form>>>();
        readonly System.Windows.Forms.Timer reloj = new System.Windows.Forms.Timer { Interval = 100 };

        public static void Ejecuta(Action cuerpo)
        {
            if (Directory.Exists(Carpeta)) Directory.Delete(Carpeta, true);
            Directory.CreateDirectory(Carpeta);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Carpeta);
            // Without a sound card, Mono's player spins on each system sound; this device discards it.
            Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sin-sonido.conf"));
            Exception error = null;
            Thread hilo = new Thread(() =>
            {
                try { cuerpo(); }
                catch (Exception e) { error = e; }
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            });
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            hilo.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public Guion()
        {
            reloj.Tick += Tick;
            reloj.Start();
        }

        /* Next step: what to do with the next form of type T that opens */
        public Guion Con<T>(Action<T> accion) where T : Form
        {
            pasos.Enqueue(new KeyValuePair<Type, Action<Form>>(typeof(T), f => accion((T)f)));
            return this;
        }

        public int Pendientes { get { return pasos.Count; } }

        void Tick(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.IsDisposed || !f.Visible) continue;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    Mensajes.Add(f.Text + ": " + Campo<string>(f, "msgbox_text"));
                    f.Close();
                }
                else if (pasos.Count > 0 && pasos.Peek().Key == f.GetType())
                {
                    // Run from the message loop, not inside Tick, so that the timer goes on
                    // answering the message boxes that the step opens.
                    f.BeginInvoke(pasos.Dequeue().Value, f);
                    return;
                }
            }
        }

        public void Dispose()
        {
            reloj.Dispose();
        }

        public static T Campo<T>(object o, string nombre)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo campo = t.GetField(nombre, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (campo != null) return (T)campo.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, nombre);
        }

        public static void Pulsa(object o, string nombre)
        {
            object control = Campo<object>(o, nombre);
            if (control is ToolStripMenuItem) ((ToolStripMenuItem)control).PerformClick();
            else ((Button)control).PerformClick();
        }

        public static void Texto(object o, string nombre, string texto)
        {
            Campo<Control>(o, nombre).Text = texto;
        }

        /* Lets the message loop run until the condition holds, for at most segundos */
        public static void Espera(Func<bool> condicion, int segundos)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            while (!condicion() && reloj.Elapsed.TotalSeconds < segundos)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condicion(), "condición no alcanzada en " + segundos + " s");
        }
    }
}
