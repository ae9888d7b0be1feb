using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Program.Tests
{
    /// <summary>
    /// Runs a program's Main with a link in a process of its own beside the tests, so that
    /// Application.StartupPath is this folder. Each message box is printed as "MSG caption|text"
    /// and closed; each further argument names a button to click, in turn, once it shows, or is
    /// "-": print the visible buttons as "BTN text" and end.
    /// </summary>
    public static class Driver
    {
        public static void Main(string[] args)
        {
            Assembly program = Assembly.LoadFrom(AppDomain.CurrentDomain.BaseDirectory + args[0] + ".exe");
            Queue<string> clicks = new Queue<string>(args.Skip(2));
            DateTime end = DateTime.Now.AddSeconds(40);
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                    {
                        Console.WriteLine("MSG {0}|{1}", form.Text, text.GetValue(form));
                        form.Close();
                        return;
                    }
                }
                List<Button> buttons = Application.OpenForms.Cast<Form>().Where(f => f.Visible).SelectMany(Buttons).ToList();
                if (clicks.Count > 0 && clicks.Peek() == "-")
                {
                    buttons.ForEach(b => Console.WriteLine("BTN " + b.Text));
                    Environment.Exit(0);
                }
                Button button = buttons.FirstOrDefault(b => clicks.Count > 0 && b.Text == clicks.Peek() && b.Visible && b.Enabled);
                if (button != null)
                {
                    clicks.Dequeue();
                    button.BeginInvoke(new Action(button.PerformClick));
                }
                if (DateTime.Now > end)
                {
                    Console.WriteLine("TIMEOUT");
                    Environment.Exit(1);
                }
            };
            timer.Start();
            program.EntryPoint.Invoke(null, new object[] { new[] { args[1] } });
        }

        private static IEnumerable<Button> Buttons(Control control)
        {
            return control.Controls.OfType<Button>().Concat(control.Controls.Cast<Control>().SelectMany(Buttons));
        }
    }
}
