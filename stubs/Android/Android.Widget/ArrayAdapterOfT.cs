// Stand-in for the Android API (Mono.Android): only the members the project calls, with plain behaviour.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    /// <summary>Rows of items shown as text: each row is the layout resource, its text the item's ToString().</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _objects = objects;
        }

        public override int Count { get { return _objects.Count; } }

        public override T this[int position] { get { return _objects[position]; } }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
            text.Text = "" + _objects[position];
            return view;
        }

        public void SetDropDownViewResource(int resource)
        {
        }
    }
}
