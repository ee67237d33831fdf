// Plain stand-in for the CAD component VectorDraw (namespaces VectorDraw.Actions, .WinMessages,
// .Professional.Actions, .Professional.ActionUtilities): user input for the running command.
// Each answer is taken, in this order, from strings posted by PostCommandActionString, from the
// Answers queue a test fills, or from the user (command line text, clicks on the drawing control).
// With no answer and no visible control the input is cancelled. Windows messages are not used:
// DispatchMessage hands a key to the stand-in's command line only.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;

namespace VectorDraw.Actions
{
    public enum StatusCode
    {
        Cancel = 0, Success = 1,
        Normal = Success, Yes = Success, Ended = Success,
        Canceled = Cancel, UserCanceled = Cancel, None = Cancel, NoValue = Cancel, Bad = Cancel
    }

    [Flags]
    public enum ValueTypeEnum { COORDINATES_WIZARD = 1 }

    public enum VdConstAction { }

    public class BaseAction
    {
        readonly string name, space;
        internal BaseAction(string name, string space = "VectorDraw.Actions") { this.name = name; this.space = space; }
        internal string JobName => "BaseAction_" + name;
        public ValueTypeEnum ValueTypeProp { get; internal set; }
        public gPoint ReferencePoint { get; internal set; }
        public gPoint ExtensionReferencePoint => ReferencePoint;
        public gPoint OsnapOrthoMouseLocation { get; internal set; } = new gPoint();
        public bool WaitingPoint { get; internal set; }
        public override string ToString() { return space + "." + name; }
    }
}

namespace VectorDraw.WinMessages
{
    public class MessageManager
    {
        public struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
        }

        public static bool TranslateMessage(ref MSG msg) { return msg.message == 0x100; }

        // A key-down (0x100) to the command line's text box acts as that key; other messages are dropped.
        public static IntPtr DispatchMessage(ref MSG msg)
        {
            for (Control c = msg.message == 0x100 ? Control.FromHandle(msg.hwnd) : null; c != null; c = c.Parent)
                if (c is global::vdCommandLine.vdCommandLine line) { line.Key((Keys)msg.wParam.ToInt32()); break; }
            return IntPtr.Zero;
        }
    }
}

namespace VectorDraw.Professional.Actions
{
    public enum TouchGestureActions { All }
}

namespace VectorDraw.Professional.ActionUtilities
{
    using VectorDraw.Actions;

    public class ActionUtility
    {
        readonly vdDocument doc;
        readonly Queue<object> posted = new Queue<object>();
        bool waiting;
        object answer;
        internal ActionUtility(vdDocument doc) { this.doc = doc; }
        // Answers a test fills: gPoint, "x,y[,z]", other strings, int, vdFigure, vdSelection; null or "" cancels.
        public Queue<object> Answers { get; } = new Queue<object>();
        internal BaseAction Current { get; private set; } = new BaseAction("ActionIdle");
        internal bool Waiting => waiting;
        internal void Post(string text) { posted.Enqueue(text); }
        internal void Answer(object value) { answer = value; waiting = false; }

        internal object Ask(string name, gPoint reference = null, string space = "VectorDraw.Actions")
        {
            object given = null;
            if (posted.Count > 0) given = posted.Dequeue();
            else if (Answers.Count > 0) given = Answers.Dequeue();
            else
            {
                Professional.Control.VectorDrawBaseControl c = doc.BaseControl;
                if (waiting || c == null || !c.IsHandleCreated || !c.Visible) return null;
                BaseAction a = new BaseAction(name, space) { ReferencePoint = reference, WaitingPoint = true, ValueTypeProp = ValueTypeEnum.COORDINATES_WIZARD };
                if (!doc.StartAction(a)) return null;
                BaseAction previous = Current;
                Current = a;
                waiting = true;
                answer = null;
                doc.CommandAction.OpenLoops++;
                try
                {
                    while (waiting && !c.IsDisposed) { Application.DoEvents(); Thread.Sleep(5); }
                }
                finally
                {
                    waiting = false;
                    doc.CommandAction.OpenLoops--;
                    Current = previous;
                    doc.EndAction(a);
                }
                return answer;
            }
            if (given is string s) doc.Echo(s);
            return given;
        }

        public StatusCode getUserPoint(out gPoint point)
        {
            point = gPoint.Parse(Ask("ActionGetPoint"));
            return point != null ? StatusCode.Success : StatusCode.Cancel;
        }

        public gPoint getUserRefPointLine(gPoint reference) { return gPoint.Parse(Ask("ActionGetRefPoint", reference)); }

        // Returns (rotation, width, height): the offsets of the picked corner from the reference point.
        public gPoint getUserRect(gPoint reference)
        {
            gPoint p = gPoint.Parse(Ask("ActionGetRect", reference));
            return p == null ? null : new gPoint(0, p.x - reference.x, p.y - reference.y);
        }

        public StatusCode getUserRectViewCS(gPoint reference, out Box box)
        {
            gPoint p = gPoint.Parse(Ask("ActionGetRectFromPointSelectDCS", reference));
            box = p == null ? null : new Box(new[] { reference, p });
            return p != null ? StatusCode.Success : StatusCode.Cancel;
        }

        public string getUserString() { return Ask("ActionGetString")?.ToString(); }

        public StatusCode getUserInt(out int value)
        {
            object o = Ask("ActionGetInt");
            if (o is int i) { value = i; return StatusCode.Success; }
            return int.TryParse(o?.ToString(), out value) ? StatusCode.Success : StatusCode.Cancel;
        }

        // A click or point that hits nothing asks again; a cancel gives Cancel with both outputs null.
        public StatusCode getUserEntity(out vdFigure figure, out gPoint point)
        {
            while (true)
            {
                object o = Ask("ActionGetEntity");
                figure = o as vdFigure;
                point = figure != null ? figure.PickPoint() : gPoint.Parse(o);
                if (point == null) { figure = null; return StatusCode.Cancel; }
                if (figure == null) figure = doc.Pick(point);
                if (figure != null) return StatusCode.Success;
            }
        }

        // Each click adds the entity under it; a click on empty space and a second one select by crossing window.
        public vdSelection getUserSelection()
        {
            vdSelection selection = new vdSelection();
            selection.SetUnRegisterDocument(doc);
            while (true)
            {
                object o = Ask("ActionSelectEntities", null, "VectorDraw.Professional.ActionUtility");
                if (o is vdSelection s) { selection.AddRange(s); continue; }
                vdFigure f = o as vdFigure;
                gPoint p = gPoint.Parse(o);
                if (f == null && p == null) return selection;
                if (f == null) f = doc.Pick(p);
                if (f == null)
                {
                    gPoint q = gPoint.Parse(Ask("ActionGetRectFromPointSelectDCS", p));
                    if (q == null) return selection;
                    selection.SelectWorld(Render.RenderSelect.SelectingMode.CrossingWindowRectangle, new gPoints { p, q });
                }
                else if (!selection.FindItem(f)) selection.Add(f);
                doc.Redraw(true);
            }
        }
    }
}
