// Stand-in for the host program's API: its dialog box, password page and support services (not
// the host's code).
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio;

namespace ABBInternal.GUISupport
{
    /// <summary>What a page of DialogBox offers, with Apply or ApplyAsync.</summary>
    public interface IDialogPageBase
    {
        event EventHandler Activated;
        event EventHandler CanApplyChanged;
        bool CanApply { get; }
        string Caption { get; }
        Bitmap Icon { get; }
    }

    public interface IDialogPage : IDialogPageBase
    {
        bool Apply();
    }

    public interface IDialogPageAsync : IDialogPageBase
    {
        Task<bool> ApplyAsync();
        /// <summary>When true the dialog stays open until ApplyAsync has finished.</summary>
        bool WaitForApply { get; }
    }

    /// <summary>
    /// A modal dialog holding the page, with OK and Cancel: OK is enabled while the page can
    /// apply, and closes the dialog only when the page's Apply returns true.
    /// </summary>
    public static class DialogBox
    {
        public static DialogResult Show(Control page) => Show(null, page, null);

        public static DialogResult Show(Control page, string caption) => Show(null, page, caption);

        public static DialogResult Show(IWin32Window owner, Control page, string caption)
        {
            using (Form form = new Form())
            {
                IDialogPageBase dialogPage = page as IDialogPageBase;
                form.Text = string.IsNullOrEmpty(caption) ? dialogPage?.Caption : caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
                Button cancel = new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Name = "OK", Text = "OK", Enabled = dialogPage?.CanApply ?? true };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                page.Location = new Point(6, 6);
                form.ClientSize = new Size(page.Width + 12, page.Height + 12 + ok.Height + 12);
                form.Controls.Add(page);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (dialogPage != null)
                    dialogPage.CanApplyChanged += (s, e) => ok.Enabled = dialogPage.CanApply;
                ok.Click += async (s, e) =>
                {
                    if (dialogPage is IDialogPageAsync asyncPage)
                    {
                        Task<bool> apply = asyncPage.ApplyAsync();
                        if (asyncPage.WaitForApply)
                        {
                            ok.Enabled = cancel.Enabled = false;
                            bool applied = await apply;
                            ok.Enabled = cancel.Enabled = true;
                            if (!applied)
                                return;
                        }
                    }
                    else if (dialogPage is IDialogPage syncPage && !Apply(syncPage, form.Text))
                    {
                        return;
                    }
                    form.DialogResult = DialogResult.OK;
                };
                DialogResult result = form.ShowDialog(owner);
                form.Controls.Remove(page);
                return result;
            }
        }

        /// <summary>What the page changes is one undo step, named by the dialog's title.</summary>
        static bool Apply(IDialogPage page, string caption)
        {
            Project.UndoContext.BeginUndoStep(caption);
            try
            {
                return page.Apply();
            }
            finally
            {
                Project.UndoContext.EndUndoStep();
            }
        }
    }

    /// <summary>Asks for a password: a new one twice (both must match), or an existing one that
    /// Verify must accept.</summary>
    public class PasswordControl : UserControl, IDialogPage
    {
        readonly bool _newPassword;
        readonly TextBox _password = new TextBox { Name = "password", UseSystemPasswordChar = true };
        readonly TextBox _confirm = new TextBox { Name = "confirm", UseSystemPasswordChar = true };
        readonly ErrorProvider _error = new ErrorProvider();

        public PasswordControl(string message, bool newPassword)
        {
            _newPassword = newPassword;
            Label text = new Label { Text = message, Location = new Point(0, 0), Size = new Size(300, 40) };
            Label label = new Label { Text = "Password:", Location = new Point(0, 46), AutoSize = true };
            _password.SetBounds(120, 43, 170, 22);
            Controls.AddRange(new Control[] { text, label, _password });
            if (newPassword)
            {
                Controls.Add(new Label { Text = "Confirm password:", Location = new Point(0, 76), AutoSize = true });
                _confirm.SetBounds(120, 73, 170, 22);
                Controls.Add(_confirm);
            }
            Size = new Size(310, newPassword ? 100 : 70);
            _error.ContainerControl = this;
            _password.TextChanged += (s, e) => OnInputChanged();
            _confirm.TextChanged += (s, e) => OnInputChanged();
        }

        public event EventHandler Activated;
        public event EventHandler CanApplyChanged;

        public Func<string, bool> Verify { get; set; }
        public string Password => _password.Text;
        public bool CanApply => !_newPassword || _password.Text == _confirm.Text;
        public string Caption => string.Empty;
        public Bitmap Icon => null;

        public bool Apply()
        {
            if (!_newPassword && Verify != null && !Verify(Password))
            {
                _error.SetError(_password, "The password is wrong.");
                return false;
            }
            return true;
        }

        void OnInputChanged()
        {
            _error.SetError(_password, null);
            CanApplyChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class AppConfiguration
    {
        /// <summary>The folder of the component libraries, in the program's folder.</summary>
        public static string ABBLibraryDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Library");
    }

    /// <summary>Blank placeholder pictures.</summary>
    public static class Images
    {
        public static Bitmap Warning { get; } = new Bitmap(16, 16);
        public static Bitmap SignalLow { get; } = new Bitmap(16, 16);
        public static Bitmap SignalHigh { get; } = new Bitmap(16, 16);
        public static Bitmap SmartComponent_Large { get; } = new Bitmap(32, 32);
        public static Bitmap Controller_Large { get; } = new Bitmap(32, 32);
    }

    public static class Services
    {
        public static void ShowColorDialog(Control control, bool fullOpen)
        {
            using (ColorDialog dialog = new ColorDialog { Color = control.BackColor, FullOpen = fullOpen })
            {
                if (dialog.ShowDialog(control) == DialogResult.OK)
                    control.BackColor = dialog.Color;
            }
        }

        /// <summary>A salted PBKDF2 hash, "salt:hash" in base 64. The stand-in has one format, so
        /// the flag, which the host reads, changes nothing.</summary>
        public static string ComputeHash(string text, bool flag)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(text, salt));
        }

        public static bool VerifyHash(string text, string hash)
        {
            string[] parts = hash.Split(':');
            return parts.Length == 2 && Convert.ToBase64String(Derive(text, Convert.FromBase64String(parts[0]))) == parts[1];
        }

        static byte[] Derive(string text, byte[] salt)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(text, salt, 10000))
                return kdf.GetBytes(32);
        }
    }
}
