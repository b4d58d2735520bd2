/*
 * Reflection helpers that let tests call a form's private handlers and read its private fields as
 * a key press or click would, plus a poller that answers modal dialogs; the assembly attribute
 * makes xUnit run tests one at a time.
 */
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalroMex.Tests
{
    /// <summary>Reaches the forms' private handlers and controls, as their keys and buttons do.</summary>
    static class Ajuda
    {
        const BindingFlags Todos = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static object Chama(object o, string metodo, params object[] args)
        {
            // Invoke wraps whatever the handler throws in TargetInvocationException, so rethrowing
            // the inner one lets a test see the handler's own exception.
            try { return o.GetType().GetMethod(metodo, Todos).Invoke(o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Campo<T>(object o, string nome)
        {
            return (T)o.GetType().GetField(nome, Todos).GetValue(o);
        }

        public static void Clique(object form, string botao)
        {
            Chama(form, botao, new object(), System.EventArgs.Empty);
        }

        /// <summary>Acts on the next form of type T once it is open (for modal dialogs).</summary>
        public static void QuandoAbrir<T>(System.Action<T> accao) where T : System.Windows.Forms.Form
        {
            // A WinForms timer ticks on the UI message loop that ShowDialog keeps running, so the
            // action runs while the caller is still inside ShowDialog; it polls every 100 ms and
            // stops at the first visible match.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                {
                    if (f is T && f.Visible)
                    {
                        timer.Stop();
                        accao((T)f);
                        return;
                    }
                }
            };
            timer.Start();
        }
    }
}
