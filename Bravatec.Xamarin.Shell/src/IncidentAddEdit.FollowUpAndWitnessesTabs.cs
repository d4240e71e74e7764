/*
 * Builds the controls for two tabs of the incident add/edit page: a follow-up questionnaire and a
 * witnesses section. Each question is a FontLabel followed by a PickerExtended offering "-- Please
 * Select --", "Yes" and "No", or by an EditorAutoHeight for free text. All controls are appended
 * in order to the stack layouts sl_FollowUp and sl_Witnesses. Pickers, editors and some labels are
 * kept in fields of the partial class so other members can read answers and change visibility.
 * Both methods only append children, so the layouts must already exist when they run.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using PCLStorage;
using Plugin.Media;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using FFImageLoading.Forms;


namespace Bravatec.Xamarin.Shell {
	public partial class IncidentAddEdit : CorePage {

		/// <summary>
		/// Append order is display order, so moving a block here moves the question on screen.
		/// </summary>
		void BuildFollowUpTab() {


			// Labels and controls here use the same font, size and colours from
			// DataManager.Options and the c_Picker fields.
			sl_FollowUp.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Was the incident captured on CCTV?\r\n(If Yes, arrange for a copy to be downloaded to CD)", FontSize = 14, TextColor = DataManager.Options.DarkText });
			rb_IncidentCaptured = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			// Index 0 is a placeholder meaning no answer, so Yes is index 1 and No is index 2 for
			// every picker in this file.
			rb_IncidentCaptured.Items.Add("-- Please Select --"); rb_IncidentCaptured.Items.Add("Yes"); rb_IncidentCaptured.Items.Add("No");
			sl_FollowUp.Children.Add(rb_IncidentCaptured);
			// SelectedIndex is set only after the three items exist; with no items, index 0 would
			// be out of range.
			rb_IncidentCaptured.SelectedIndex = 0;

			// AddSpacer separates each question block from the next one in the same layout.
			AddSpacer(sl_FollowUp);


			sl_FollowUp.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Have you taken photographs of the incident scene?\r\n(If Yes, please attach to the airs report)", FontSize = 14, TextColor = DataManager.Options.DarkText });
			rb_Photographs = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_Photographs.Items.Add("-- Please Select --"); rb_Photographs.Items.Add("Yes"); rb_Photographs.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Photographs);
			rb_Photographs.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);


			// Unlike the earlier question labels, this one is stored in a field, so other members
			// can reach it after the tab is built; it starts visible.
			lbl_SkyGuard = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				Text = "Was the Sky Guard alarm activated?",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_SkyGuard);
			rb_SkyGuard = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_SkyGuard.Items.Add("-- Please Select --"); rb_SkyGuard.Items.Add("Yes"); rb_SkyGuard.Items.Add("No");
			sl_FollowUp.Children.Add(rb_SkyGuard);
			rb_SkyGuard.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);
			sl_FollowUp.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Describe action to make area safe/prevent a reoccurrence:", FontSize = 14, TextColor = DataManager.Options.DarkText });
			// Free-text answer with no placeholder item and no SelectedIndex; an empty Text means
			// nothing was typed.
			txt_FollowUpDescription = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
			sl_FollowUp.Children.Add(txt_FollowUpDescription);
			AddSpacer(sl_FollowUp);


			sl_FollowUp.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Were there any witnesses to the incident?\r\n(If Yes, obtain a witness statement)", FontSize = 14, TextColor = DataManager.Options.DarkText });
			// This picker is a separate control from rb_Witnesses on the witnesses tab, though
			// both ask whether there were witnesses.
			rb_WitnessStatement = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_WitnessStatement.Items.Add("-- Please Select --"); rb_WitnessStatement.Items.Add("Yes"); rb_WitnessStatement.Items.Add("No");
			sl_FollowUp.Children.Add(rb_WitnessStatement);
			rb_WitnessStatement.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);


			sl_FollowUp.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Have you reviewed the relevant risk assessment?", FontSize = 14, TextColor = DataManager.Options.DarkText });
			rb_RiskAssessment = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_RiskAssessment.Items.Add("-- Please Select --"); rb_RiskAssessment.Items.Add("Yes"); rb_RiskAssessment.Items.Add("No");
			sl_FollowUp.Children.Add(rb_RiskAssessment);
			rb_RiskAssessment.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);


			// The label starts hidden, while the picker after it is created without setting
			// IsVisible.
			lbl_Samples = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				IsVisible = false,
				Text = "Are samples available for examination or lab analysis?\r\n(If Yes, provide details)",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_Samples);
			rb_Samples = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_Samples.Items.Add("-- Please Select --"); rb_Samples.Items.Add("Yes"); rb_Samples.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Samples);
			// rb_Samples starts on the placeholder like the other pickers, with no handler
			// attached here.
			rb_Samples.SelectedIndex = 0;


			// Created hidden, with no spacer between it and the picker, so the picker and editor
			// read as one block.
			txt_Samples = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, IsVisible = false, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
			sl_FollowUp.Children.Add(txt_Samples);
			AddSpacer(sl_FollowUp);


			// Hidden at first, like the other samples and results labels that follow.
			lbl_SamplesAnalysis = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				IsVisible = false,
				Text = "Have samples been taken away by anyone for analysis/assistance?",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_SamplesAnalysis);
			rb_SampleAnalysis = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_SampleAnalysis.Items.Add("-- Please Select --"); rb_SampleAnalysis.Items.Add("Yes"); rb_SampleAnalysis.Items.Add("No");
			sl_FollowUp.Children.Add(rb_SampleAnalysis);
			// No spacer follows the editor above this picker, only the one below it.
			rb_SampleAnalysis.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);


			// Same layout as the samples block: hidden label, picker, then a hidden detail editor.
			lbl_Results = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				IsVisible = false,
				Text = "Have any results been issued?\r\n(If Yes, provide details)",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_Results);
			rb_Results = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_Results.Items.Add("-- Please Select --"); rb_Results.Items.Add("Yes"); rb_Results.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Results);
			rb_Results.SelectedIndex = 0;


			// Created hidden; no code in this method makes it visible.
			txt_Results = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, IsVisible = false, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
			sl_FollowUp.Children.Add(txt_Results);
			AddSpacer(sl_FollowUp);


			// Kept in a field and created hidden, like the other labels in the lower part of this
			// tab.
			lbl_EHOLoungers = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				IsVisible = false,
				Text = "Is the EHO involved?\r\n(If Yes, provide details)",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_EHOLoungers);
			rb_EHOLoungers = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_EHOLoungers.Items.Add("-- Please Select --"); rb_EHOLoungers.Items.Add("Yes"); rb_EHOLoungers.Items.Add("No");
			sl_FollowUp.Children.Add(rb_EHOLoungers);
			rb_EHOLoungers.SelectedIndex = 0;


			// Hidden detail editor that pairs with rb_EHOLoungers, in the same picker-then-editor
			// layout as the samples and results blocks.
			txt_EHOLoungers = new EditorAutoHeight { Placeholder = "Type here...", PlaceholderColor = c_PickerText, IsVisible = false, FontSize = 16, BackgroundColor = c_PickerBackground, TextColor = c_PickerText };
			sl_FollowUp.Children.Add(txt_EHOLoungers);
			AddSpacer(sl_FollowUp);


			// Hidden label for the last question on the tab; no spacer follows its picker.
			lbl_NSF = new FontLabel {
				FontFamily = DataManager.Options.TextFamily,
				IsVisible = false,
				Text = "Would you like NSF to visit the house to provide advice or support?",
				FontSize = 14,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_NSF);
			rb_NSF = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_NSF.Items.Add("-- Please Select --"); rb_NSF.Items.Add("Yes"); rb_NSF.Items.Add("No");
			sl_FollowUp.Children.Add(rb_NSF);
			// The follow-up tab ends with this picker left on the placeholder index 0.
			rb_NSF.SelectedIndex = 0;

		}


		/// <summary>
		/// Fills sl_Witnesses with a yes/no witness picker and a free-text box for names and
		/// contact details, in that order.
		/// </summary>
		void BuildWitnessesTab() {


			// The escaped quotes display "Yes" inside the label text, and the \r\n places the
			// instruction on a second line.
			sl_Witnesses.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Were there any witnesses to the incident?\r\nIf \"Yes\", obtain a witness statement", FontSize = 14, TextColor = DataManager.Options.DarkText });
			rb_Witnesses = new PickerExtended { HeightRequest = 45, IsEnabled = true, BackgroundColor = c_PickerBackground, TextColor = c_PickerText, PlaceholderTextColor = c_PickerText };
			rb_Witnesses.Items.Add("-- Please Select --"); rb_Witnesses.Items.Add("Yes"); rb_Witnesses.Items.Add("No");
			sl_Witnesses.Children.Add(rb_Witnesses);
			// Starts on the placeholder, the same as every picker on the follow-up tab.
			rb_Witnesses.SelectedIndex = 0;

			AddSpacer(sl_Witnesses);


			sl_Witnesses.Children.Add(new FontLabel { FontFamily = DataManager.Options.TextFamily, Text = "Witness names and contact details:", FontSize = 14, TextColor = DataManager.Options.DarkText });
			// The only editor in this file given a keyboard setting; CapitalizeSentence
			// capitalises the first letter of each sentence as names and details are typed.
			txt_WitnessDetails = new EditorAutoHeight {
				Placeholder = "Type here...",
				PlaceholderColor = c_PickerText,
				FontSize = 16,
				BackgroundColor = c_PickerBackground,
				TextColor = c_PickerText,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
			};
			// The witnesses tab ends here with no trailing spacer.
			sl_Witnesses.Children.Add(txt_WitnessDetails);


		}


	}
}
