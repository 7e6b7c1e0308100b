using System;
using System.Windows.Forms;

namespace TimeDoctorII
{
    public class Program
    {
        // A trace given on the command line is loaded at once.
        [STAThread]
        static void Main(string[] args)
        {
            MainForm form = new MainForm();
            if (args.Length > 0)
                form.LoadTrace(args[0]);
            Application.Run(form);
        }
    }
}
