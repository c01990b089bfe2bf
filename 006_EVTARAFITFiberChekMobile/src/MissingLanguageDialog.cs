/*
 * Shows a yes/no alert dialog whose message, checkbox label and button captions are picked in the
 * language given to the constructor, with English for any code it does not list. The dialog offers
 * to open another app's store page and lets the user ask not to see the dialog again. CreateDialog
 * builds the view, and its positive button only sets the _yes flag. The real work happens in
 * OnDismiss, which saves the checkbox choice as a shared preference and then, if the user chose
 * yes, starts the store navigation in GoToFCMClassic.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Text;
using EVTARA.FIT.FiberChek.Mobile.UI;

namespace EVTARA.FIT.FiberChek.Mobile
{
	/// <summary>
	/// Missing Language dialog.
	/// </summary>
	public class MissingLanguageDialog : FCMDialog
	{
		/// <summary>
		/// The yes flag -> Whether the user selects YES or NO
		/// </summary>
		private bool _yes;

		/// <summary>
		/// The check box view.
		/// </summary>
		private CheckBox _checkBox;

		/// <summary>
		/// The lang code.
		/// </summary>
		private String _langCode;

		/// <summary>
		/// The code is compared exactly, and case-sensitively, against the culture names in the
		/// four text methods. Any other value, including null, falls through to their default
		/// branches and gives English text.
		/// </summary>
		public MissingLanguageDialog (string languageCode)
		{
			_langCode = languageCode;
		}

		/// <summary>
		/// Create and return the main dialog.
		/// </summary>
		protected override Dialog CreateDialog (Bundle savedInstanceState)
		{
			// Activity, the hosting activity, is the context for the builder and for every view
			// created below.
			AlertDialog.Builder dialog = new AlertDialog.Builder (Activity);
			dialog.SetIcon (Resource.Drawable.actionbar_icon);
			dialog.SetMessage (GetMessage());

            // The checkbox is wrapped in a FrameLayout so that the margins set in its
            // FrameLayout.LayoutParams are applied by a parent; the dialog's custom view alone
            // would not give it spacing.
            Android.Widget.FrameLayout checkBoxLayout = new Android.Widget.FrameLayout(Activity);
            _checkBox = new Android.Widget.CheckBox(Activity);
            _checkBox.Text = GetCheckBoxText();

            Android.Widget.FrameLayout.LayoutParams layoutParams =
                new Android.Widget.FrameLayout.LayoutParams(
                    Android.Views.ViewGroup.LayoutParams.MatchParent,
                    Android.Views.ViewGroup.LayoutParams.WrapContent
                );
            // The same 15 dp value, converted to pixels, is used for all four margins so the
            // checkbox is inset evenly from the dialog edges.
            int margin = DroidUtils.DpToPx(15);
            layoutParams.LeftMargin = layoutParams.TopMargin =
                layoutParams.RightMargin = layoutParams.BottomMargin = margin;

            _checkBox.LayoutParameters = layoutParams;
            checkBoxLayout.AddView(_checkBox);
            dialog.SetView(checkBoxLayout);

            // The empty handler still gives the dialog a "no" button that closes it. _yes stays
            // false, so OnDismiss only records the checkbox.
            dialog.SetNegativeButton(this.GetNo(),
                delegate(object o, Android.Content.DialogClickEventArgs e)
                {
                    // Do nothing for now.
                }
            );

			dialog.SetPositiveButton(this.GetYes(), 
				delegate(object o, Android.Content.DialogClickEventArgs e)
				{
					// Only this flag is set here; OnDismiss reads it and opens the store page
					// after the dialog closes.
					this._yes = true;
				}
			);

			return dialog.Create ();
		}

		/// <summary>
		/// GetMessage, GetCheckBoxText, GetYes and GetNo each switch on the same ten culture codes.
		/// A code added to or removed from one of them must be changed in all four, or the dialog
		/// will mix English with another language.
		/// </summary>
		private string GetMessage()
		{
			String enMessage = "FiberChekMOBILE was updated to a new version that does not have the Japanese language. This language will be added to FiberChekMOBILE in a future release. However, you may install the FiberChekMOBILE Classic app in order to get the Japanese language now. Do you want to install FiberChekMOBILE Classic now?";
			switch (_langCode) {
				case "de-DE":
                    return "FiberChekMOBILE wurde auf eine neue Version aktualisiert, die Deutsch nicht unterstützt. Unterstützung für die deutsche Sprache wird in einer zukünftigen Version enthalten sein. Sie können jedoch die FiberChekMOBILE Classic App installieren um direkte Unterstützung für die deutsche Sprache zu erhalten. Wollen Sie FiberChekMOBILE Classic jetzt installieren?";
				case "es-ES":
                    return "FiberChekMOBILE se actualizó a una nueva versión que no tiene el idioma español. Este idioma se agregará a FiberChekMOBILE en una versión futura. Sin embargo, puede instalar la aplicación FiberChekMOBILE Classic para obtener el idioma español ahora. ¿Desea instalar FiberChekMOBILE Classic ahora?";
                case "fr-FR":
                    return "FiberChekMOBILE a été mis à jour vers une nouvelle version qui n'a pas la langue française. Cette langue sera ajoutée à FiberChekMOBILE dans une prochaine version. Cependant, vous pouvez installer l'application FiberChekMOBILE Classic afin d'obtenir la langue française maintenant. Voulez-vous installer FiberChekMOBILE Classic maintenant?";
                case "it-IT":
                    return "FiberChekMOBILE è stato aggiornato a una nuova versione che non ha la lingua italiana. Questa lingua verrà aggiunta a FiberChekMOBILE in una versione futura. Tuttavia, è possibile installare l'app FiberChekMOBILE Classic al fine di ottenere la lingua italiana ora. Vuoi installare FiberChekMOBILE Classic adesso?";
                case "ja-JP":
                    return "FiberChekMOBILE は日本語の入っていない新バージョンにアップデートされました。日本語は、将来再リリースの際にFiberChekMOBILEに加えられますが、当面はFiberChekMOBILE Classicアプリを代わりにインストールしても構いません。すぐにFiberChekMOBILE Classicをインストールしたいですか？";
                case "ko-KR":
                    return "FiberChekMOBILE이 한국어가없는 새 버전으로 업데이트되었습니다. 이 언어는 향후 릴리스에서 FiberChekMOBILE에 추가됩니다. 그러나 한국어 언어를 사용하려면 FiberChekMOBILE Classic 응용 프로그램을 설치하십시오. FiberChekMOBILE Classic을 지금 설치 하시겠습니까?";
                case "pt-BR":
                    return "O FiberChekMOBILE foi atualizado para uma nova versão que não possui o idioma português. Este idioma será adicionado ao FiberChekMOBILE em uma versão futura. No entanto, você pode instalar o aplicativo FiberChekMOBILE Classic para obter a língua portuguesa agora. Você quer instalar o FiberChekMOBILE Classic agora?";
                case "ru-RU":
                    return "FiberChekMOBILE был обновлен до новой версии, которая не имеет русского языка. Этот язык будет добавлен в FiberChekMOBILE в будущей версии. Однако вы можете установить приложение FiberChekMOBILE Classic для получения русского языка. Вы хотите установить FiberChekMOBILE Classic сейчас?";
                case "vi-VN":
                    return "FiberChekMOBILE đã được cập nhật lên một phiên bản mới không có tiếng Việt. Ngôn ngữ này sẽ được thêm vào FiberChekMOBILE trong bản phát hành trong tương lai. Tuy nhiên, bạn có thể cài đặt ứng dụng FiberChekMOBILE Classic để có được tiếng Việt ngay bây giờ. Bạn có muốn cài đặt FiberChekMOBILE Classic bây giờ không?";
                case "zh-CHS":
                    return "FiberChekMOBILE已更新为不具有中文语言的新版本。 该语言将在未来版本中添加到FiberChekMOBILE中。 但是，您现在可以安装FiberChekMOBILE Classic应用程序以便使用中文语言。 你想现在安装FiberChekMOBILE Classic吗？";
                default:
                    return enMessage;
			}
		}

		/// <summary>
		/// Label for the checkbox that OnDismiss checks before saving the preference; it uses the
		/// same mapping as GetMessage.
		/// </summary>
		private string GetCheckBoxText()
		{
			String enOption = "Do not show again";
			switch (_langCode) {
				case "de-DE":
				return "Nicht wieder anzeigen";
				case "es-ES":
				return "No mostrar de nuevo";
				case "fr-FR":
				return "Ne plus afficher";
				case "it-IT":
				return "Non visualizzare più questo messaggio";
				case "ja-JP":
				return "再度表示しない";
				case "ko-KR":
				return "다시 표시하지 않음";
				case "pt-BR":
				return "Não mostrar novamente";
				case "ru-RU":
				return "Больше не показывать";
				case "vi-VN":
				return "Không hiển thị lại";
				case "zh-CHS":
				return "不再显示";
				default:
				return enOption;
			}
		}

		/// <summary>
		/// Positive-button caption; unknown codes fall back to upper-case "YES".
		/// </summary>
		private string GetYes() 
		{
			switch (_langCode) {
				case "de-DE":
					return "Ja";
				case "es-ES":
					return "Sí";
				case "fr-FR":
					return "Oui";
				case "it-IT":
					return "sì";
				case "ja-JP":
					return "はい";
				case "ko-KR":
				return "예";
				case "pt-BR":
					return "sim";
				case "ru-RU":
					return "да";
				case "vi-VN":
					return "Vâng";
				case "zh-CHS":
				return "是";
				default:
				return "YES";
			}
		}

		/// <summary>
		/// Negative-button caption; unknown codes fall back to upper-case "NO".
		/// </summary>
		private string GetNo() 
		{
			switch (_langCode) {
			case "de-DE":
				return "Nein";
			case "es-ES":
				return "No";
			case "fr-FR":
				return "Non";
			case "it-IT":
				return "no";
			case "ja-JP":
				return "いいえ";
			case "ko-KR":
			return "아니";
			case "pt-BR":
				return "não";
			case "ru-RU":
				return "нет";
			case "vi-VN":
				return "Không";
			case "zh-CHS":
			return "没有";
			default:
			return "NO";
			}
		}

		public override void OnDismiss(Android.Content.IDialogInterface dialog)
		{
			// The base dismissal runs first, and the preference write and navigation follow it.
			base.OnDismiss(dialog);
			// _checkBox is assigned only in CreateDialog, so this depends on the dialog having
			// been created before it is dismissed. The preference key string is the only link to
			// the code that reads this setting, so it must stay exactly the same. Commit writes
			// the change synchronously.
			if (_checkBox.Checked) {
				
				// Record the user preference of not showing this dialog again.
				UIApp.Current.GetSharedPreferences().Edit().PutBoolean(
					"MigrationManager.DoNotShowMissingLangDialog", true).Commit();

			}

			// The checkbox is handled before navigation, so the "do not show again" choice is
			// saved even if starting the store activity fails.
			if (_yes) {

				// Go to FCM Classic.
				GoToFCMClassic();

			}
		}

		/// <summary>
		/// Opens the store listing for a fixed package id. It first tries the market: scheme, which
		/// a store app handles. If no activity accepts that intent, ActivityNotFoundException is
		/// caught and the same listing is opened as an https page, which a browser can show.
		/// </summary>
		private void GoToFCMClassic()
		{
			Application.Logger.Debug("Navigating to FCM Classic on Google Play...");
			// The package id is added to both URIs, so changing the target app needs only this one
			// value changed.
			var package = "com.evtara.fiberchekmobile.classic";
			try
			{
				StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView,
					Android.Net.Uri.Parse("market://details?id=" + package)));
			}
			catch (Android.Content.ActivityNotFoundException)
			{
				StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView,
					Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + package)));
			}
		}

	}
}
