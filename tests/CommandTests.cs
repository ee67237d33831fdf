/*
 * Helpers shared by the CommandTests partial class, plus a test of the file commands. Commands are
 * typed through EditorWindow. A Windows instance polls on a timer for each modal form a command
 * opens and hands it the next queued answer. The answer builders (Text, Grid, File) reach into
 * those forms by control type or private field through reflection. Live lists the active layout's
 * undeleted entities for the assertions. Space queues answers and presses the space bar in the
 * command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AGInterfaces;
using Teltano.GeoAPI;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using Xunit;
using FPoint = Teltano.FieldData.Point;

namespace Tests
{
    // The CAD editor's file, drawing, editing, import/export and classification commands, typed
    // into its command line or started from their buttons; inputs come from the drawing's answer
    // queue and the windows they open are answered by Windows below.
    [Collection("cwd")]
    public partial class CommandTests
    {
        /// <summary>
        /// Reaches both private and public instance members of the forms under test; static members
        /// are not included.
        /// </summary>
        private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        // Answers, in order, each modal window a command opens (message boxes are left to
        // EditorWindow's MessageBoxes, which answer No).
        private class Windows : IDisposable
        {
            /// <summary>
            /// One answer per expected window, used front to back; a window that opens once the
            /// queue is empty is left alone.
            /// </summary>
            private readonly Queue<Action<Form>> _answers = new Queue<Action<Form>>();
            /// <summary>
            /// A Windows Forms timer, so Tick runs on the UI thread whenever messages are pumped,
            /// including inside a modal form's own loop. That is how an answer reaches a form while
            /// the command that opened it is still blocked.
            /// </summary>
            private readonly Timer _timer = new Timer { Interval = 40 };
            /// <summary>
            /// The form answered last, kept so that a still-open form is not taken for the next
            /// window on a later tick.
            /// </summary>
            private Form _last;

            internal Windows(params Action<Form>[] answers)
            {
                foreach (var a in answers) _answers.Enqueue(a);
                _timer.Tick += (s, e) =>
                {
                    if (_answers.Count == 0) return;
                    // Picks the first visible modal form that is neither the last one answered nor
                    // the main editor window; forms with a msgbox_text field are message boxes and
                    // are left to MessageBoxes.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Modal && o.Visible && o != _last && !(o is IxlaBex.Form1)
                        && o.GetType().GetField("msgbox_text", Any) == null);
                    // No eligible form yet: wait for a later tick without using up an answer.
                    if (f == null) return;
                    _last = f;
                    // The answer is dequeued before it runs, so if it throws, the queue has
                    // already moved on to the next answer.
                    _answers.Dequeue()(f);
                };
                _timer.Start();
            }

            /// <summary>
            /// True once every queued answer has been handed to a form; tests assert it to show
            /// each expected window actually appeared.
            /// </summary>
            internal bool Done => _answers.Count == 0;

            public void Dispose()
            {
                // Stops the polling; any answers still queued are dropped.
                _timer.Dispose();
            }
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Depth-first, each child before its own descendants, so First in the callers takes
            // the first match in that order.
            return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
        }

        private static void Press(Form f, string button)
        {
            // First throws if no button carries exactly that text.
            All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        // A value prompt (AGE_PROMPT): the text, then OK.
        private static Action<Form> Text(string text)
        {
            // Uses the first text box in the prompt's control tree.
            return f => { All(f).OfType<TextBox>().First().Text = text; Press(f, "OK"); };
        }

        // An engine dialog: the values into its property grid, then the button.
        private static Action<Form> Grid(string button, params (string name, object value)[] values)
        {
            return f =>
            {
                // The selected object is edited directly through reflection, not through the
                // grid's editors; an unknown property name makes GetProperty return null and the
                // SetValue call throw.
                object o = All(f).OfType<PropertyGrid>().First().SelectedObject;
                foreach (var (name, value) in values) o.GetType().GetProperty(name).SetValue(o, value);
                Press(f, button);
            };
        }

        // A file dialog: the file typed, then its Open/Save button.
        private static Action<Form> File(string path)
        {
            return f =>
            {
                // The form found is the dialog's window; its private owner field leads back to the
                // FileDialog, whose private file-name box and open/save handler then act as if the
                // user typed the path and clicked.
                var dialog = (FileDialog)f.GetType().GetField("owner", Any).GetValue(f);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(dialog)).Text = path;
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", Any).Invoke(dialog, new object[] { null, EventArgs.Empty });
            };
        }

        private static T Field<T>(object o, string name)
        {
            // Reads a field declared on the object's runtime type; throws if no field has that
            // name.
            return (T)o.GetType().GetField(name, Any).GetValue(o);
        }

        private static List<T> Live<T>(EditorWindow w) where T : vdFigure
        {
            // Deleted entities stay in the collection with a flag, so they are filtered out; only
            // the active layout is searched.
            return w.Doc.ActiveLayOut.Entities.ArrayItems.OfType<T>().Where(f => !f.Deleted).ToList();
        }

        private static string TempFile(string extension)
        {
            // A new unique name in the temp folder on each call; the file itself is not created
            // here.
            return Path.Combine(Path.GetTempPath(), "cmd" + Guid.NewGuid().ToString("N") + extension);
        }

        private static void Square(EditorWindow w, double x, double y, double side)
        {
            // Corners go counterclockwise from (x, y), then C; e.g. Square(w, 0, 0, 100) types 0,0
            // 100,0 100,100 0,100 and C, which the tests then find as one polyline.
            w.Type("PL", x + "," + y, (x + side) + "," + y, (x + side) + "," + (y + side), x + "," + (y + side), "C");
        }

        // A button of a drawing tab (ActivateButton, CloseButton).
        private static Button Tab(EditorWindow w, int index, string button)
        {
            // drawingControlItems holds one entry per open drawing tab; the tests count it to see
            // that NEW and OPEN add tabs.
            object item = w.Get<System.Collections.IList>("drawingControlItems")[index];
            return (Button)item.GetType().GetProperty(button).GetValue(item);
        }

        private static void Space(EditorWindow w, params object[] answers)
        {
            foreach (object answer in answers) w.Doc.ActionUtility.Answers.Enqueue(answer);
            // Unlike EditorWindow.Type, this leaves the command-line text unchanged and sends
            // Space instead of Enter.
            typeof(Control).GetMethod("OnKeyDown", Any).Invoke(w.Form.activeVdControl.FrameControl.CommandLine.UserText, new object[] { new KeyEventArgs(Keys.Space) });
            Application.DoEvents();
        }

        [Fact]
        public void SaveSaveAsNewAndOpen_KeepTheDrawingInItsFile()
        {
            // The first save goes to file; SAVEAS and the later reopening both use other.
            string file = TempFile(".dwg"), other = TempFile(".dwg");
            using (var w = new EditorWindow())
            using (var windows = new Windows(File(file), File(other), File(other)))
            {
                // The first save of a new drawing asks for its file; the CLA file follows it.
                Square(w, 0, 0, 100);
                w.Type("QSAVE");
                Assert.Equal(file, w.Doc.FileName);
                Assert.Equal(Path.GetFileNameWithoutExtension(file), Tab(w, 0, "ActivateButton").Text);
                Assert.Equal(Path.ChangeExtension(file, ".AGM"), AGE.AGENGINE.AGE_CLA_FILENAME);

                w.Type("LINE", "0,200", "100,200", "");
                w.Type("SAVEAS");
                Assert.Equal(other, w.Doc.FileName);
                w.Type("LINE", "0,300", "100,300", "");
                w.Type("SAVE");
                // SAVE on an already-named drawing writes back to other, so the second line goes
                // into that file and the document is no longer modified.
                Assert.False(w.Doc.IsModified);

                w.Type("NEW");
                // NEW adds a second tab with an empty drawing and leaves the saved one open.
                Assert.Equal(2, w.Get<System.Collections.IList>("drawingControlItems").Count);
                Assert.Empty(Live<vdFigure>(w));

                w.Type("OPEN");
                Assert.True(windows.Done);
                // OPEN adds a third tab instead of reusing the empty one; the reopened drawing
                // holds the square and both lines, so the edits made before and after SAVEAS both
                // reached other.
                Assert.Equal(3, w.Get<System.Collections.IList>("drawingControlItems").Count);
                Assert.Equal(other, w.Doc.FileName);
                Assert.Single(Live<vdPolyline>(w));
                Assert.Equal(2, Live<vdLine>(w).Count);
            }
            // Deleted only after the window and the dialog answers are disposed.
            System.IO.File.Delete(other);
            System.IO.File.Delete(file);
        }
    }
}
