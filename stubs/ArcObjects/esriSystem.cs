// Stand-in for the ArcGIS host API (ArcObjects), esriSystem library: not the real assembly, which
// no registry serves. It holds only what LandFragTools and its start call, in plain .NET.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public interface UID
    {
        object Value { get; set; }
    }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }

    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        void Add(object unk);
    }

    public class ArrayClass : IArray
    {
        private readonly List<object> _elements = new List<object>();

        public int Count
        {
            get { return _elements.Count; }
        }

        public object get_Element(int index)
        {
            return _elements[index];
        }

        public void Add(object unk)
        {
            _elements.Add(unk);
        }
    }

    public interface IName
    {
        object Open();
    }

    public interface ITrackCancel
    {
        bool Continue();
    }

    public class CancelTrackerClass : ITrackCancel
    {
        private bool _cancelled;

        public bool Continue()
        {
            return !_cancelled;
        }

        public void Cancel()
        {
            _cancelled = true;
        }
    }

    /// <summary>
    /// The desktop application's status bar. The desktop hands it in, so nothing here implements it.
    /// </summary>
    public interface IStatusBar
    {
        void ShowProgressBar(string message, int min, int max, int step, bool onePanel);
        void StepProgressBar();
        void HideProgressBar();
        void set_Message(int pane, string message);
    }
}
