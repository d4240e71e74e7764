/*
 * Lets a user pick a video, give it a title and send it to the server in pieces, one request at a
 * time. Picking a video fills a byte list and a file extension. Pressing Upload requests an upload
 * id, and then UploadNextChunk and UploadFilePartCompleted call each other, sending one base64
 * piece per request until the list is empty. The list shrinks as pieces are sent, so its remaining
 * count decides both when the loop ends and what the progress label shows. A final request closes
 * the upload by id, and any failed step pops the page and shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class HowToVideoUpload:MenuContainerPage
	{
		/// <summary>
		/// Created on the first Upload press and shared by every callback, which read their results
		/// through it.
		/// </summary>
		private Xamarin.Forms.DataAccess da_DataAccess;

		private Entry e_Desc;
		private Button btn_Select, btn_Upload;
		private Label lbl_Status;

		private DataManager dataManager;

		/// <summary>
		/// The total is captured when the upload starts so progress can be measured against the
		/// shrinking list; the id comes from the server and names every piece.
		/// </summary>
		private int i_TotalBytesToUpload, i_UploadId;

		private List<byte> l_BytesToUpload = new List<byte>();
		private string s_UploadFileExtension="";
		/// <summary>
		/// With 46080-byte pieces, a 100000-byte video goes up as 46080, 46080 and 7840 bytes.
		/// </summary>
		private int i_UploadChunkSize = 46080;//45KB


		public HowToVideoUpload(DataManager dm): base(false)
		{
			BackgroundColor = Color.FromHex("3ADE34");
			Title = "Upload Video";

			dataManager = dm;

			Grid grd_Root = new Grid();

			StackLayout stk_Root = new StackLayout { Padding = 15, Spacing = 15 };

			stk_Root.Children.Add(new Label { Text = "Upload your own 'How To' video...", TextColor = Color.White, FontSize = 16, FontAttributes = FontAttributes.Bold });


			e_Desc= new Entry { Placeholder = "Title" };

			stk_Root.Children.Add(e_Desc);
			btn_Select = new Button { Text = HelperMethods.GetTranslationText("Select Video", dataManager), BackgroundColor = Color.FromHex("E12283"), TextColor = Color.White, FontSize = 20, FontAttributes = FontAttributes.Bold, BorderRadius = 0 };
			btn_Select.Clicked += (sender, e) =>
			{
				// Each press makes a new picker and handler. Only a result with bytes reveals the
				// status label and the Upload button, so Upload cannot be pressed before a video
				// is chosen.
				var mp = DependencyService.Get<Xamarin.Forms.ISettingsManager>().InitMediaPicker_video();
				mp.ItemSelected += (s, ea) =>
				{
					if (mp.VideoBytes != null)
					{
						s_UploadFileExtension = mp.FileExtension;
						// Copied into a List so pieces can be taken from the front and removed.
						l_BytesToUpload = ((byte[])mp.VideoBytes).ToList();

						lbl_Status.IsVisible = true;
						btn_Upload.IsVisible = true;
					}
					else
					{
						DisplayAlert("Please select a video", "", "OK");
					}
				};
			};

			stk_Root.Children.Add(btn_Select);

			lbl_Status = new Label { Text = "Video Selected", IsVisible = false, TextColor = Color.White, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			stk_Root.Children.Add(lbl_Status);
			btn_Upload = new Button { Text = "Upload", IsVisible = false, BackgroundColor = Color.FromHex("E12283"), TextColor = Color.White, FontSize = 20, FontAttributes = FontAttributes.Bold, BorderRadius = 0 };
			btn_Upload.Clicked += (sender, e) =>
			{
				if (!string.IsNullOrWhiteSpace(e_Desc.Text ) )
				{
					// Sleep mode is switched back off only in the end callback.
					DependencyService.Get<Xamarin.Forms.ISettingsManager>().SetSleepMode(true);


					if (da_DataAccess == null)
					{
						da_DataAccess = new Xamarin.Forms.DataAccess();
					}

					// Hiding the buttons and locking the title stops a second upload or a new
					// selection from changing the shared byte list mid-run.
					btn_Select.IsVisible = false;
					btn_Upload.IsVisible = false;
					e_Desc.IsEnabled = false;
					i_TotalBytesToUpload = l_BytesToUpload.Count;

					da_DataAccess.GetData("StartHowToUserUpload",
										  new List<Xamarin.Forms.Param>(new Xamarin.Forms.Param[] {
											new Xamarin.Forms.Param("Session", dataManager.SessionId),
											new Xamarin.Forms.Param("Title",  e_Desc.Text.Trim() )
										  }), StartHowToUserUploadCompleted);
				}
				else
				{
					DisplayAlert("Please enter a title", "", "OK");
				}
			};
			stk_Root.Children.Add(btn_Upload);

			ScrollView scr_Root = new ScrollView { Content = stk_Root };
			grd_Root.Children.Add(scr_Root);

			Content = grd_Root;
		}

		private void StartHowToUserUploadCompleted(IAsyncResult result)
		{
			try
			{
				var ir = da_DataAccess.GetObject<Xamarin.Forms.IntResult>(result);
				// A positive id is needed to go on; zero or less is treated as failure.
				if (ir.Value > 0)
				{
					i_UploadId = ir.Value;
					UploadNextChunk();
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Navigation.PopAsync();
						DisplayAlert("Error", "Error starting upload", "OK");
					});
				}
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PopAsync();
					DisplayAlert("Error", ex.Message, "OK");
				});
			}
		}

		private void UploadNextChunk()
		{
			// Once every piece has been removed, the same method sends the closing request
			// instead, so it is entered once more after the last piece succeeds.
			if (l_BytesToUpload.Count > 0)
			{
				var bytes = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
				// Removing exactly what was taken keeps the next Take at the start of the unsent
				// bytes.
				l_BytesToUpload.RemoveRange(0, bytes.Length);
				da_DataAccess.GetData("UploadFilePart",
					   new List<Xamarin.Forms.Param>(new Xamarin.Forms.Param[] {
						new Xamarin.Forms.Param("Session", dataManager.SessionId),
						new Xamarin.Forms.Param("FileName", i_UploadId.ToString() + s_UploadFileExtension),
						new Xamarin.Forms.Param("BytesBase64String", Convert.ToBase64String(bytes))
					   }), UploadFilePartCompleted);
			}
			else
			{
				//upload complete
				da_DataAccess.GetData("EndHowToUserUpload",
					   new List<Xamarin.Forms.Param>(new Xamarin.Forms.Param[] {
						new Xamarin.Forms.Param("Session", dataManager.SessionId),
						new Xamarin.Forms.Param("Id",i_UploadId)
					   }), EndHowToUserUploadCompleted);
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
				   
					// Progress is bytes sent divided by the total. In the 100000-byte example,
					// after the first piece is taken 53920 bytes remain, and
					// (100000-53920)/100000*100 rounds to 46. With a zero total the division gives
					// NaN, Convert.ToInt32 throws, and the empty catch leaves the label unchanged.
					double complete = Convert.ToInt32(Math.Round((Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count) / Convert.ToDouble(i_TotalBytesToUpload)) * 100, 0));
					lbl_Status.Text = "Uploading... " + complete.ToString() + "%";
				}
				catch { }

			});
		}

		private void UploadFilePartCompleted(IAsyncResult result)
		{
			try
			{
				var sr = da_DataAccess.GetObject<Xamarin.Forms.StringResult>(result);
				if (!String.IsNullOrWhiteSpace(sr.Value) )
				{
					// Only the exact text "Success" continues the loop; any other text is shown to
					// the user as the reason for failure.
					if (sr.Value == "Success")
					{
						UploadNextChunk();
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							Navigation.PopAsync();
							DisplayAlert("Upload Failed", sr.Value, "OK");
						});
					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Navigation.PopAsync();
						DisplayAlert("Upload Failed", "Unknown Error", "OK");
					});
				}
			}
			catch (Exception)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PopAsync();
					DisplayAlert("Upload Failed", "", "OK");
				});
			}
		}

		private void EndHowToUserUploadCompleted(IAsyncResult result)
		{
			try
			{
				var br = da_DataAccess.GetObject<Xamarin.Forms.BoolResult>(result);
				if (br.Value)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// The pop is guarded here so that sleep mode is still restored and the
						// completion alert still shows if it throws.
						try
						{
							Navigation.PopAsync();
						}
						catch (Exception) { }

						DependencyService.Get<Xamarin.Forms.ISettingsManager>().SetSleepMode(false);
						DisplayAlert("Upload Complete", "Your video has been submitted for approval", "OK");
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Navigation.PopAsync();
						DependencyService.Get<Xamarin.Forms.ISettingsManager>().SetSleepMode(false);
						DisplayAlert("Upload Failed", "", "OK");
					});
				}
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PopAsync();
					DisplayAlert("Error", ex.Message, "OK");
				});
			}
		}

	}
}
