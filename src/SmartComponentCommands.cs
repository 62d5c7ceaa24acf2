/*
 * Hooks the smart-component services into the RobotStudio UI. Initialize subscribes to
 * certificate-verification and error events from the modeling services, then wires a fixed set of
 * command-bar buttons and one button group to shared static handlers. Each button id is handled by
 * two switch statements. The one in cmd_UpdateCommandUI sets enabled and checked state from the
 * single selected smart component or the active station, and the one in cmd_ExecuteCommand
 * performs the action. Modeling errors become localized log messages, certificate checks are
 * answered through a modal form, and the saved-state group is filled from and restored through the
 * active project's SavedStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABBInternal.GUISupport;
using ABBInternal.StationLogic;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations.Forms;
using static ABB.Robotics.RobotStudio.Selection;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.Modeling;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.SmartComponents
{
    /// <summary>
    /// Holds no state of its own, so Initialize must run before any button responds, and calling it
    /// twice would subscribe every handler a second time.
    /// </summary>
    public static class SmartComponentCommands
    {
        public static void Initialize()
        {
            CodeBehindManager.VerifyingCertificate += CodeBehindManager_VerifyingCertificate;
            SmartComponentManager.Error += SmartComponentManager_Error;

            RegisterCommands();
        }

        /// <summary>
        /// Builds one message per error code, taking e.Strings[0] as the subject, so every handled
        /// code needs at least one string. Unlisted codes leave message null, and nothing is
        /// logged. Severity stays Error except for skipped code-behind verification, which is a
        /// warning.
        /// </summary>
        static void SmartComponentManager_Error(object sender, RobotStudio.Services.Modeling.ErrorEventArgs e)
        {
            string message = null;
            string reason = string.Empty;
            LogMessageSeverity severity = LogMessageSeverity.Error;
            switch (e.ErrorCode)
            {
                case ErrorCode.IllegalIOConnection:
                    message = string.Format(Resources.IllegalIOConnection, e.Strings[0]);
                    break;
                case ErrorCode.IllegalPropertyBinding:
                    message = string.Format(Resources.IllegalPropertyBinding, e.Strings[0]);
                    break;
                case ErrorCode.CodeBehindNotFound:
                    message = string.Format(Resources.CodeBehindNotFound, e.Strings[0]);
                    break;
                case ErrorCode.CodeBehindException:
                    message = string.Format(Resources.CodeBehindException, e.Strings[0]);
                    break;
                case ErrorCode.IllegalSignalConnection:
                    // The validation result's enum name is used as a resource key, so a result
                    // without a matching resource gives a null or empty reason, and only then is
                    // the exception text consulted.
                    reason = Resources.ResourceManager.GetString(e.ValidationInfo.Result.ToString());
                    if (string.IsNullOrEmpty(reason) && e.Exception != null)
                    {
                        if (e.Exception is System.Runtime.InteropServices.COMException)
                        {
                            int comErrorCode = ((System.Runtime.InteropServices.COMException)(e.Exception)).ErrorCode;
                            // One specific COM error code gets the access-rights text; any other
                            // code is shown as eight uppercase hex digits, so 255 becomes
                            // 000000FF.
                            if (comErrorCode == unchecked((int)0xC004841C))
                            {
                                reason = Resources.CheckAccessRights;
                            }
                            else
                            {
                                reason = comErrorCode.ToString("X8");
                            }
                        }
                        else if (e.Exception is RobApiException)
                        {
                            // Only the first line of a RobApi exception message is kept, splitting
                            // on either CR or LF.
                            reason = e.Exception.Message.Split(new char[] { '\r', '\n' }).FirstOrDefault();
                        }
                        else
                        {
                            reason = e.Exception.Message;
                        }
                    }
                    // When the validation carries its own message, it is appended after a dash, so
                    // a reason that found no resource or exception text reads " - " followed by
                    // that message.
                    if (!string.IsNullOrEmpty(e.ValidationInfo.ErrorMessage))
                    {
                        reason = reason + " - " + e.ValidationInfo.ErrorMessage;
                    }

                    message = string.Format(Resources.ConnectionFailed, e.Strings[0], reason);
                    break;
                case ErrorCode.IllegalPropertyConnection:
                    // Unlike the signal case, a missing resource string is not replaced by
                    // exception text here; only the validation message can be appended.
                    reason = Resources.ResourceManager.GetString(e.ValidationInfo.Result.ToString());
                    if (!string.IsNullOrEmpty(e.ValidationInfo.ErrorMessage))
                    {
                        reason = reason + " - " + e.ValidationInfo.ErrorMessage;
                    }
                    message = string.Format(Resources.BindingFailed, e.Strings[0], reason);
                    break;
                case ErrorCode.CodeBehindSkippedVerification:
                    message = string.Format(Resources.CodeBehindSkippedVerification, e.Strings[0]);
                    severity = LogMessageSeverity.Warning;
                    break;
                default:
                    break;
            }

            // The object's name is prefixed when known. With an exception attached, the message
            // goes through LogExceptionOnce and the chosen severity is not passed along; otherwise
            // it is added to the log with that severity.
            if (message != null)
            {
                if (e.Object != null)
                {
                    message = e.Object.Name + ": " + message;
                }

                if (e.Exception != null)
                {
                    ApplicationLogger.LogExceptionOnce(message, e.Exception, true);
                }
                else
                {
                    Logger.AddMessage(new LogMessage(message, severity));
                }
            }
        }

        /// <summary>
        /// Answers a code-behind certificate check with a modal form owned by the main window. Yes
        /// with AlwaysTrust ticked gives Inherit, Yes alone gives Yes, and any other dialog result
        /// gives No.
        /// </summary>
        static void CodeBehindManager_VerifyingCertificate(object sender, RobotStudio.Services.Modeling.VerifyingCertificateEventArgs e)
        {
            VerifyCertificateForm form = new VerifyCertificateForm(e.Certificate, e.ComponentName);
            if (form.ShowDialog(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow) == DialogResult.Yes)
            {
                e.Trust = form.AlwaysTrust ? RobotStudio.Services.Modeling.VerifyingCertificateEventArgs.CertTrust.Inherit : RobotStudio.Services.Modeling.VerifyingCertificateEventArgs.CertTrust.Yes;
            }
            else
            {
                e.Trust = RobotStudio.Services.Modeling.VerifyingCertificateEventArgs.CertTrust.No;
            }
        }

        static void RegisterCommands()
        {
            // Besides its button handlers, ToolProperties is also registered as a tool command on
            // the ObjectBrowser tool host.
            RegisterCommand("ToolProperties");
            var toolHost = ToolControlManager.FindToolHost("ObjectBrowser");
            ToolControlManager.RegisterToolCommand("ToolProperties", toolHost);
            RegisterCommand("SmartComponentEditor");
            RegisterCommand("StationEditor");
            RegisterCommand("ManageProjectStates");
            RegisterCommand("CreateSmartComponent");
            RegisterCommand("EmptySmartComponent");
            RegisterCommand("SaveProjectState");
            RegisterCommand("SimulateObject");
            RegisterCommand("ProtectComponent");

            RegisterCommandGroup("ProjectStateList");
        }

        /// <summary>
        /// Every button id shares the same two handlers, so an id added here needs a case in both
        /// cmd_UpdateCommandUI and cmd_ExecuteCommand; without one it falls to default and nothing
        /// is set or done.
        /// </summary>
        static void RegisterCommand(string id)
        {
            CommandBarButton button = CommandBarButton.FromID(id);
            button.UpdateCommandUI += cmd_UpdateCommandUI;
            button.ExecuteCommand += cmd_ExecuteCommand;
        }

        static void RegisterCommandGroup(string id)
        {
            CommandBarButtonGroup group = CommandBarButtonGroup.FromID(id);
            group.DisplayCommandGroup += grpCmd_DisplayCommandGroup;
            group.ExecuteCommand += grpCmd_ExecuteCommand;
        }

        /// <summary>
        /// Runs on each UI update. The selection counts only when exactly one object is selected
        /// and it is a SmartComponent; the other ids depend only on whether a station is active.
        /// </summary>
        static void cmd_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
        {
            var selObject = SelectedObjects.SingleSelectedObject as SmartComponent;
            var activeStation = Station.ActiveStation;
            switch (e.Id)
            {
                case "ToolProperties":
                    e.Enabled = selObject != null;
                    break;
                case "SmartComponentEditor":
                    e.Enabled = selObject != null && selObject.IsEditable;
                    break;
                case "StationEditor":
                case "ManageProjectStates":
                    e.Enabled = activeStation != null;
                    break;
                case "CreateSmartComponent":
                case "EmptySmartComponent":
                    e.Enabled = activeStation != null;
                    break;
                case "SaveProjectState":
                    e.Enabled = activeStation != null;
                    break;
                case "SimulateObject":
                    // With no smart component selected, neither Enabled nor Checked is assigned.
                    // Checked mirrors membership in the active simulation configuration.
                    if (selObject != null)
                    {
                        e.Enabled = selObject.CanBeSimulated;
                        e.Checked = Simulator.ActiveConfiguration.SimulatedObjects.Contains(selObject);
                    }
                    break;
                case "ProtectComponent":
                    if (selObject != null)
                    {
                        e.Enabled = true;
                        e.Checked = selObject.IsProtected;
                    }

                    break;
                default:
                    break;
            }
        }

        static void cmd_ExecuteCommand(object sender, ExecuteCommandEventArgs e)
        {
            // sel keeps the raw selection, which the editor commands may replace with the station,
            // while selSC is the same object cast to SmartComponent, or null.
            var sel = SelectedObjects.SingleSelectedObject;
            var selSC = sel as SmartComponent;
            var activeStation = Station.ActiveStation;
            switch (e.Id)
            {
                case "ToolProperties":
                    ToolControlManager.ShowTool(typeof(DynamicPropertyEditor), e.Id);
                    break;
                case "SmartComponentEditor":
                case "StationEditor":
                case "ManageProjectStates":
                    // StationEditor and ManageProjectStates edit the active station instead of the
                    // selection; SmartComponentEditor edits the selection and also opens the
                    // property tool.
                    if (e.Id == "StationEditor" || e.Id == "ManageProjectStates")
                    {
                        sel = activeStation;
                    }
                    else
                    {
                        ToolControlManager.ShowTool(typeof(DynamicPropertyEditor), "ToolProperties");
                    }
                    // An editor already bound to the same object is reused and brought forward, so
                    // each object has at most one editor window. Other windows showing the object,
                    // such as the station's view, are not editors.
                    Window[] windows = UIEnvironment.Windows.FindWindows(delegate(Window w)
                    {
                        return w is SmartComponentEditorWindow && w.Tag == sel;
                    });
                    if (windows.Length != 0)
                    {
                        SmartComponentEditorWindow editorWindow = windows[0] as SmartComponentEditorWindow;
                        if (e.Id == "ManageProjectStates")
                        {
                            // Only when an existing editor is reused for ManageProjectStates is it
                            // switched to its first tab; a newly added editor gets no tab call.
                            editorWindow.SetActiveTab(0);
                        }
                        Window.ActiveWindow = windows[0];
                    }
                    else
                    {
                        UIEnvironment.Windows.Add(new SmartComponentEditorWindow(sel as ProjectObject));
                    }

                    break;
                case "CreateSmartComponent":
                    CreateEmptySmartComponent(activeStation, true);
                    break;
                case "EmptySmartComponent":
                    // The new component is placed under whatever object the active document window
                    // is bound to; if that tag does not implement IHasGraphicComponents, nothing
                    // is created.
                    IHasGraphicComponents parent = DocumentWindow.ActiveDocumentWindow.Tag as IHasGraphicComponents;
                    if (parent != null)
                    {
                        CreateEmptySmartComponent(parent, false);
                    }
                    break;
                case "SaveProjectState":
                    ShowSaveStateDialog(activeStation, e.Id);
                    break;
                case "SimulateObject":
                    if (selSC != null)
                    {
                        // Toggles membership in the active simulation configuration, so each
                        // execution flips the Checked state shown by cmd_UpdateCommandUI.
                        if (Simulator.ActiveConfiguration.SimulatedObjects.Contains(selSC))
                        {
                            Simulator.ActiveConfiguration.SimulatedObjects.Remove(selSC);
                        }
                        else
                        {
                            Simulator.ActiveConfiguration.SimulatedObjects.Add(selSC);
                        }
                    }
                    break;
                case "ProtectComponent":
                    // Unlocking asks for a password only when a PasswordHash attribute exists; a
                    // protected component without one is unprotected directly. Cancelling keeps
                    // both the hash and the protection.
                    if (selSC.IsProtected)
                    {
                        string hash = null;
                        if (selSC.Attributes.TryGetValue("PasswordHash", out hash))
                        {
                            if (DialogBox.Show(new PasswordControl(Resources.UnlockMessage, false) { Verify = delegate(string s) { return ABBInternal.GUISupport.Services.VerifyHash(s, hash); } }) == DialogResult.Cancel)
                            {
                                return;
                            }

                            selSC.Attributes.Remove("PasswordHash");
                        }

                        selSC.IsProtected = false;
                    }
                    else
                    {
                        // Locking sets IsProtected even when the password is left empty. In that
                        // case no hash is stored, so a later unlock asks for nothing.
                        PasswordControl control = new PasswordControl(Resources.LockMessage, true);
                        if (DialogBox.Show(control) == DialogResult.Cancel)
                        {
                            return;
                        }
                        selSC.IsProtected = true;

                        if (!string.IsNullOrEmpty(control.Password))
                        {
                            selSC.Attributes.Add("PasswordHash", ABBInternal.GUISupport.Services.ComputeHash(control.Password, false));
                        }

                        // After locking, every open editor whose component has selSC in
                        // GetAllParents(true) is closed. ToArray takes a snapshot first, so
                        // closing windows does not alter the collection being iterated.
                        foreach (SmartComponentEditorWindow w in ABB.Robotics.RobotStudio.Environment.UIEnvironment.Windows.OfType<SmartComponentEditorWindow>().Where(w => (w.Tag as SmartComponent)?.GetAllParents(true).Any(p => p == selSC) == true).ToArray())
                        {
                            w.Close();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Kept out of cmd_ExecuteCommand: the dialog holds a WPF tree, and a runtime without WPF
        /// still runs the other commands when only this method names it.
        /// </summary>
        static void ShowSaveStateDialog(Station activeStation, string id)
        {
            SaveStateControl control = new SaveStateControl(activeStation);
            // The dialog title is the button caption with any "..." removed, so a caption such as
            // "Save State..." becomes "Save State".
            string title = CommandBarButton.FromID(id).Caption.Replace("...", "");
            ABBInternal.GUISupport.DialogBox.Show(ABB.Robotics.RobotStudio.Environment.UIEnvironment.MainWindow, control, title);
        }

        /// <summary>
        /// The item's Tag is the state name that grpCmd_DisplayCommandGroup supplied, used as the
        /// key into SavedStates. The restore task is handed back through CompletionTask instead of
        /// being awaited here.
        /// </summary>
        static void grpCmd_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
        {
            Project project = Project.ActiveProject;
            switch (e.Id)
            {
                case "ProjectStateList":
                    e.CompletionTask = project.SavedStates[(string)e.Tag].RestoreAsync();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the list each time it is shown, adding one item per saved state of the active
        /// project. The name serves as both text and tag, and the last argument joins the state's
        /// time, a newline and its description.
        /// </summary>
        static void grpCmd_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
        {
            Project project = Project.ActiveProject;
            switch (e.Id)
            {
                case "ProjectStateList":
                    foreach (var state in project.SavedStates)
                    {
                        e.AddItem(state.Name, state.Name, Resources.SavedState, false, true, state.Time.ToString() + System.Environment.NewLine + state.Description);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Names the component uniquely within parent before adding it. With edit true, the
        /// modeling browser is activated if present, the new component becomes the only selection,
        /// and a new editor window and the property tool are opened. With edit false, the component
        /// is only added.
        /// </summary>
        static void CreateEmptySmartComponent(IHasGraphicComponents parent, bool edit)
        {
            SmartComponent sc = new SmartComponent();
            sc.Name = NamingManager.GetUniqueNameForType(typeof(SmartComponent), parent);
            parent.GraphicComponents.Add(sc);
            if (edit)
            {
                Window w = UIEnvironment.Windows["ModelingBrowser"];
                if (w != null)
                {
                    Window.ActiveWindow = w;
                }
                SelectedObjects.Clear();
                SelectedObjects.Add(sc);
                UIEnvironment.Windows.Add(new SmartComponentEditorWindow(sc));
                ToolControlManager.ShowTool(typeof(DynamicPropertyEditor), "ToolProperties");
            }
        }
    }
}
