/*
 * Hosts a SmartComponentDesigner in a document window that edits one project object and closes
 * itself when that object leaves the project. The constructor subscribes to undo, redo,
 * object-change and active-project events and limits the visible ribbon tabs to Home, Modeling and
 * Simulation. Only after that does it assign the component. The Closing handler detaches the
 * static event handlers and shuts the designer down, so a closed window stops receiving
 * project-wide events.
 */
using System;
using System.ComponentModel;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using CommandBarButton = ABB.Robotics.RobotStudio.Environment.CommandBarButton;

namespace RobotStudio.UI.SmartComponents
{
    class SmartComponentEditorWindow : DocumentWindow
    {
        public SmartComponentEditorWindow(ProjectObject obj)
            : base(null, new SmartComponentDesigner())
        {
            Closing += SmartComponentEditorWindow_Closing;
            Project.UndoContext.Undone += CheckObject;
            Project.UndoContext.Redone += CheckObject;
            ProjectObject.ProjectObjectChanged += Project_ProjectObjectChanged;
            Project.ActiveProjectChanged += Project_ActiveProjectChanged;
            ((SmartComponentDesigner)Control).ComponentChanged += SmartComponentDesigner_ComponentChanged;
            DefaultTabVisibility = false;
            SetTabVisibility("Home", true);
            SetTabVisibility("Modeling", true);
            SetTabVisibility("Simulation", true);
            Component = obj;
        }

        public ProjectObject Component
        {
            get => ((SmartComponentDesigner)Control).Component;
            private set => ((SmartComponentDesigner)Control).Component = value;
        }

        public void SetActiveTab(int tab)
        {
            ((SmartComponentDesigner)Control).SetActiveTab(tab);
        }

        void SmartComponentDesigner_ComponentChanged(object sender, EventArgs e)
        {
            // Tag mirrors the edited object while the window is open; the Closing handler resets
            // it to null.
            Tag = Component;
            UpdateCaption();
        }

        void UpdateCaption()
        {
            // A station shows the StationEditor command's caption instead of its own name. A null
            // component leaves the caption as it was.
            if (Component is Station)
            {
                Caption = CommandBarButton.FromID("StationEditor").Caption;
            }
            else if (Component != null)
            {
                Caption = Component.Name;
            }
        }

        void Project_ActiveProjectChanged(object sender, EventArgs e)
        {
            Close();
        }

        void Project_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            // Only changes to the edited object matter. A rename just refreshes the caption, while
            // any other change type rechecks whether the window must close.
            if (e.ChangedObject == Component)
            {
                if (e.ChangeType == ProjectObjectChangeType.Rename)
                    UpdateCaption();
                else
                    CheckObject(sender, e);
            }
        }

        void CheckObject(object sender, EventArgs e)
        {
            // Closes when the object no longer belongs to a project, which undo or redo can cause.
            // It also closes when the object is a graphic component with a library set.
            if (Component != null && (Component.ContainingProject == null || Component is GraphicComponent graphicComp && graphicComp.Library != null))
            {
                Close();
            }
        }

        void SmartComponentEditorWindow_Closing(object sender, CancelEventArgs e)
        {
            Project.UndoContext.Undone -= CheckObject;
            Project.UndoContext.Redone -= CheckObject;
            ProjectObject.ProjectObjectChanged -= Project_ProjectObjectChanged;
            Project.ActiveProjectChanged -= Project_ActiveProjectChanged;
            ((SmartComponentDesigner)Control).Shutdown();
            Tag = null;
        }

        public override string HelpId => ((SmartComponentDesigner)Control).HelpId;
    }
}
