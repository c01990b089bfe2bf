/*
 * Lets the user choose a StrataSync server, log in or out, request an account and start a full
 * sync, and shows the logged-in user's details. OnCreateView binds the widgets to an
 * IStrataSyncSetup2 model. Server type and custom URL flow from the widgets to the model, and the
 * user fields flow from the model to the text views. Load and Login run on a background thread.
 * Their results come back as PropertyChanged events: the binders handle the user fields, and
 * model_PropertyChanged moves to the UI thread and switches the layout between its logged-out and
 * logged-in states. OnDestroyView unsubscribes from the model and disposes every binding.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Mobile.StrataSync;
using EVTARA.FIT.FiberChek.Mobile.UI.StrataSync;
using EVTARA.FIT.FiberChek.Mobile.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using Unity;


namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public partial class StrataSyncSetupFragment : SetupFragment
    {

        private IStrataSyncSetup2 _model;

        /// <summary>
        /// The root view is kept because UpdateVisibleViews looks up header views in it on each
        /// login-state change.
        /// </summary>
        private View _view;

        // Server
        private Spinner _serverTypeSpinner;
        /// <summary>
        /// Maps the spinner position to the server type at the same index of the array it was built
        /// with.
        /// </summary>
        private SpinnerBindingHelper<StrataSyncServerType> _serverTypeSpinnerHelper;
        private EditText _customUrlEditText;

        // User info
        private TextView _firstNameTxtView, _lastNameTxtView, _loginNameTxtView, _techIDTxtView, _accountIDTxtView;

        // Buttons
        private Button _loginBtn, _logoutBtn, _requestAccountBtn, _syncAllBtn;

        // Misc
        private IList<IDisposable> _bindings;
        /// <summary>
        /// Thread marshaller handed to the user-info binders, whose values can change while Load or
        /// Login runs on a background thread.
        /// </summary>
        private IThreadMarshaller _tm;



        public StrataSyncSetupFragment(IStrataSyncSetup2 model)
            : base(model)
        {
            _model = model;
            _bindings = new List<IDisposable>();
            _tm = ThreadMarshallerService.GetThreadMarshaller();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            _view = inflater.Inflate(Resource.Layout.StrataSyncSetup_layout, null);

            // Server
            _serverTypeSpinner = _view.FindViewById<Spinner>(Resource.Id.StrataSyncSetup_serverTypeSpinner);
            // One array is the source of both the adapter's labels and the helper's values.
            // Spinner position i therefore always corresponds to serverTypes[i].
            StrataSyncServerType[] serverTypes = (StrataSyncServerType[])typeof(StrataSyncServerType).GetEnumValues();
            ArrayAdapter<string> serverTypeAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, 
                serverTypes.Select(e => e.Localize()).ToArray());
            serverTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _serverTypeSpinner.Adapter = serverTypeAdapter;
            _serverTypeSpinnerHelper = new SpinnerBindingHelper<StrataSyncServerType>(_serverTypeSpinner, serverTypes);
            _bindings.Add(_serverTypeSpinnerHelper);
            // OneWayToSource: choosing a server in the spinner writes the model's ServerType, and
            // the model does not drive the spinner.
            _bindings.Add(new PropertyBinder(_model, "ServerType", _serverTypeSpinnerHelper, "SelectedItem", PropertyBinderMode.OneWayToSource));
            _customUrlEditText = _view.FindViewById<EditText>(Resource.Id.StrataSyncSetup_customServerUrlEditText);

            // User info
            _firstNameTxtView = _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_firstNameTextView);
            _lastNameTxtView = _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_lastNameTextView);
            _loginNameTxtView = _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_loginNameTextView);
            _techIDTxtView = _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_techIDTextView);
            _accountIDTxtView = _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_accountIDTextView);

            // Buttons
            _loginBtn = _view.FindViewById<Button>(Resource.Id.StrataSyncSetup_loginButton);
            _logoutBtn = _view.FindViewById<Button>(Resource.Id.StrataSyncSetup_logoutButton);
            _requestAccountBtn = _view.FindViewById<Button>(Resource.Id.StrataSyncSetup_requestAccountButton);
            _syncAllBtn = _view.FindViewById<Button>(Resource.Id.StrataSyncSetup_syncAllButton);

            // Bindings
            _bindings.Add(new TextViewBinding(_model, "BaseUrl", _customUrlEditText, PropertyBinderMode.OneWayToSource, true));
            // OneWay bindings copy the LoggedInUser fields into the text views as the model
            // reports changes.
            _bindings.Add(new PropertyBinder(_model, "LoggedInUser.FirstName", _firstNameTxtView, "Text", PropertyBinderMode.OneWay, null, null, null, _tm));
            _bindings.Add(new PropertyBinder(_model, "LoggedInUser.LastName", _lastNameTxtView, "Text", PropertyBinderMode.OneWay, null, null, null, _tm));
            _bindings.Add(new PropertyBinder(_model, "LoggedInUser.LoginName", _loginNameTxtView, "Text", PropertyBinderMode.OneWay, null, null, null, _tm));
            _bindings.Add(new PropertyBinder(_model, "LoggedInUser.TechId", _techIDTxtView, "Text", PropertyBinderMode.OneWay, null, null, null, _tm));
            _bindings.Add(new PropertyBinder(_model, "LoggedInUser.AccountId", _accountIDTxtView, "Text", PropertyBinderMode.OneWay, null, null, null, _tm));

            // Take events
            _loginBtn.Click += loginBtn_Click;
            _logoutBtn.Click += logoutBtn_Click;
            _requestAccountBtn.Click += requestAccountBtn_Click;
            _syncAllBtn.Click += syncAllBtn_Click;
            // The model raises PropertyChanged from background work, and model_PropertyChanged
            // handles the marshalling.
            _model.PropertyChanged += model_PropertyChanged;


            // Ensure initial view visibilities are correct
            model_PropertyChanged(null, new PropertyChangedEventArgs("LoggedInUser"));

            // Localizable text
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_header).Text = "StrataSync Login".Localize();
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_selectServerHeader).Text = "Server:".Localize();
            // The colon is appended after localizing, so the translation key stays "URL".
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_customServerUrlEditTextHeader).Text = "URL".Localize() + ":";
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_notLoggedInDescription).Text = "Quote Request/Name:".Localize();
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_loginNameTextViewHeader).Text = "Login Name".Localize() + ":";            
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_techIDTextViewHeader).Text = "Tech ID".Localize() + ":";
            _view.FindViewById<TextView>(Resource.Id.StrataSyncSetup_accountIDTextViewHeader).Text = "Account ID".Localize() + ":";
            _loginBtn.Text = "Log in".Localize();
            _logoutBtn.Text = "Log out".Localize();
            _requestAccountBtn.Text = "Request Account".Localize();
            _syncAllBtn.Text = "Sync All Now".Localize();
            
            return _view;
        }

        /// <summary>
        /// Load runs only if the model is not loaded yet, and it runs off the UI thread. Its
        /// results reach the view through the bindings and the PropertyChanged handler.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (!_model.IsLoaded)
                UIApp.BeginInvokeOnBackgroundThread(() => _model.Load());
        }

        public override void OnPause()
        {
            base.OnPause();

            // Hide keyboard
            if (Activity.CurrentFocus != null)
            {
                var imm = (Android.Views.InputMethods.InputMethodManager)Android.App.Application.Context.GetSystemService (Android.App.Application.InputMethodService);
                imm.HideSoftInputFromWindow (Activity.CurrentFocus.WindowToken, (Android.Views.InputMethods.HideSoftInputFlags)0);
            }
        }


        public override void OnDestroyView()
        {
            base.OnDestroyView();


            // Unsubscribing keeps model events from reaching a handler that would touch the
            // destroyed view.
            _model.PropertyChanged -= model_PropertyChanged;

            foreach (var b in _bindings)
                b.Dispose();
        }


        /// <summary>
        /// Events raised off the main thread are re-posted to the UI thread and handled there by
        /// calling this method again. Only LoggedInUser changes alter the layout.
        /// </summary>
        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (!UIApp.IsMainThread())
            {
                UIApp.InvokeOnUIThread(() => model_PropertyChanged(sender, e));
                return;
            }

            switch (e.PropertyName)
            {
                case "LoggedInUser":
                    UpdateVisibleViews();
                    break;
            }
        }

        /// <summary>
        /// A null LoggedInUser means logged out: the description, URL header, login and
        /// request-account controls are shown, and the user headers, logout and sync are hidden. A
        /// non-null user reverses every one of these.
        /// </summary>
        private void UpdateVisibleViews()
        {

            if (_model.LoggedInUser == null)
            {
                _view.FindViewById(Resource.Id.StrataSyncSetup_notLoggedInDescription).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.StrataSyncSetup_customServerUrlEditTextHeader).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.StrataSyncSetup_firstNameTextViewHeader).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.StrataSyncSetup_loginNameTextViewHeader).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.StrataSyncSetup_techIDTextViewHeader).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.StrataSyncSetup_accountIDTextViewHeader).Visibility = ViewStates.Gone;
                _loginBtn.Visibility = ViewStates.Visible;
                _logoutBtn.Visibility = ViewStates.Gone;
                _requestAccountBtn.Visibility = ViewStates.Visible;
                _syncAllBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                _view.FindViewById(Resource.Id.StrataSyncSetup_notLoggedInDescription).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.StrataSyncSetup_customServerUrlEditTextHeader).Visibility = ViewStates.Gone;
                _view.FindViewById(Resource.Id.StrataSyncSetup_firstNameTextViewHeader).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.StrataSyncSetup_loginNameTextViewHeader).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.StrataSyncSetup_techIDTextViewHeader).Visibility = ViewStates.Visible;
                _view.FindViewById(Resource.Id.StrataSyncSetup_accountIDTextViewHeader).Visibility = ViewStates.Visible;
                _loginBtn.Visibility = ViewStates.Gone;
                _logoutBtn.Visibility = ViewStates.Visible;
                _requestAccountBtn.Visibility = ViewStates.Gone;
                _syncAllBtn.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Login runs on a background thread. The change to LoggedInUser then updates the view
        /// through model_PropertyChanged.
        /// </summary>
        private void loginBtn_Click(object sender, EventArgs e)
        {
            UIApp.BeginInvokeOnBackgroundThread(() => _model.Login());
        }

        private void requestAccountBtn_Click(object sender, EventArgs e)
        {
            var dlg = new QuoteRequestDialog();
            dlg.Show(this);
        }

        private void syncAllBtn_Click(object sender, EventArgs e)
        {
            // StrataSyncUIRunner is resolved from the application's Unity container, and this
            // fragment is passed in as the host of the sync.
            Application.Current.Container.Resolve<StrataSyncUIRunner>().SyncAll(this);
        }
    }
}
