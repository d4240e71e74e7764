/*
 * Lets a user edit a bio of up to 300 characters and saves it as a generic configuration record
 * through a remote procedure call. The constructor builds a scrolling three-row grid with a label
 * holding a live characters-left counter, an auto-height editor and a save button. Saving calls
 * the create procedure when the parent's config list is null or empty, and otherwise updates the
 * list's last entry. Each completion callback writes the decoded text back to the parent
 * UserProfile on the main thread, shows a notice and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
  public class UserProfileEditBio : MenuContainerPage
  {
    DataManager DataManager;

    Grid mainGrid;

    object _parentPage;

    List<Generic_Configuration> config;
    MultiUser MultiUser { get; set; }

    FormattedString fs_Bio = new FormattedString();
    EditorAutoHeight ed_Bio;
    public UserProfileEditBio(DataManager dataManager, string Bio, object parentPage = null) : base(false)
    {
      DataManager = dataManager;
      _parentPage = parentPage;
      // parentPage must be a UserProfile, because the cast and the read of config fail for null or
      // any other type; config then holds the parent's list object itself, not a copy.
      config = ((UserProfile)_parentPage).config;

      NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
      NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
      BackgroundColor = dataManager.Options.PageBackground;
      Title = HelperMethods.GetTranslationText("Edit Profile", DataManager);

      ScrollView sv_MainGrid = new ScrollView();
      mainGrid = new Grid
      {
        Margin = new Thickness(5, 15, 5, 5),
        BackgroundColor = Color.Transparent,
        ColumnSpacing = 0,
        RowSpacing = 0,
      };

      // Row 0 sizes to the label, row 1 takes the remaining height for the editor frame, and row 2
      // is a fixed 60 units for the button.
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
      mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

      fs_Bio = new FormattedString();
      fs_Bio.Spans.Add(new Span { Text = HelperMethods.GetTranslationText("Bio", DataManager) + " ", FontFamily = dataManager.Options.TextFamilyBold, FontSize = 16 });
      // Span index 1 is the counter, and both the constructor and Ed_Bio_TextChanged replace its
      // text by that index.
      fs_Bio.Spans.Add(new Span { Text = "(300/300 " + HelperMethods.GetTranslationText("characters left", DataManager) + ")", FontFamily = dataManager.Options.TextFamilyLight, TextColor = dataManager.Options.DarkGrey, FontSize = 13 });

      mainGrid.Children.Add(new FontLabel
      {
        Margin = new Thickness(10, 10, 0, 0),
        FontFamily = dataManager.Options.TextFamilyBold,
        TextColor = Color.Black,
        HorizontalTextAlignment = TextAlignment.Start,
        FontSize = 16,
        FormattedText = fs_Bio,
      });


      ed_Bio = new EditorAutoHeight
      {
        Text = Bio != null ? Bio.ConvertUnicode() : "",
        FontFamily = dataManager.Options.TextFamily,
        TextColor = Color.Black,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        FontSize = 15,
        BackgroundColor = Color.White,
        Margin = new Thickness(5),
        MaxLength = 300
      };
      if (Bio != null)
      {
        // A 120-character bio gives "(180/300 characters left)"; a value below zero is clamped so
        // the counter never shows a negative number.
        int remaining = 300 - Bio.ConvertUnicode().Length;
        if (remaining < 0) { remaining = 0; }
        fs_Bio.Spans[1].Text = "(" + remaining + "/300 " + HelperMethods.GetTranslationText("characters left", DataManager) + ")";
      }

      ed_Bio.Focused += (sender, e2) =>
      {
        // Scrolls back to the top without animation whenever the editor gains focus.
        sv_MainGrid.ScrollToAsync(0, 0, false);
      };

      ed_Bio.TextChanged += Ed_Bio_TextChanged;

      var bioFrame = new Frame
      {
        HasShadow = false,
        BorderColor = Color.LightGray,
        BackgroundColor = Color.White,
        Content = ed_Bio,
        Margin = 5,
        CornerRadius = 5,
        Padding = new Thickness(0, 10, 0, 10),
      };
      mainGrid.Children.Add(bioFrame, 0, 1);

      var btn_SaveChanges = new Button
      {
        Text = HelperMethods.GetTranslationText("Save", DataManager),
        BackgroundColor = dataManager.Options.ButtonBackground,
        TextColor = dataManager.Options.ButtonText,
        CornerRadius = 5,
        Margin = new Thickness(10, 5, 10, 5),
      };

      // The editor and button stay disabled while the call is in flight, so repeated clicks cannot
      // send duplicate requests; the page is popped by a completion callback.
      btn_SaveChanges.Clicked += (sender, e) =>
      {
        UpdateBio();
        ed_Bio.IsEnabled = false;
        btn_SaveChanges.IsEnabled = false;
        btn_SaveChanges.Text = HelperMethods.GetTranslationText("Saving", DataManager);
      };
      mainGrid.Children.Add(btn_SaveChanges, 0, 2);


      sv_MainGrid.Content = mainGrid;
      Content = sv_MainGrid;
    }

    private void Ed_Bio_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Reads the editor's current text rather than the event arguments, and uses the same 300
      // limit and clamp as the constructor.
      int remaining = 300 - ed_Bio.Text.Length;
      if (remaining < 0) { remaining = 0; }
      fs_Bio.Spans[1].Text = "(" + remaining + "/300 " + HelperMethods.GetTranslationText("characters left", DataManager) + ")";
    }

    private void UpdateBio()
    {
      // A missing or empty config list means no bio record exists yet, so a new one is created.
      if (config == null || config.Count == 0)
      {
        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Param>(){
        new Param ("Parent_Id", DataManager.MultiUser.MultiUserId),
        new Param ("Generic_Configuration_Table_Id", 2),
        new Param ("Generic_Configuration_Key_Id", 221),
        new Param ("Value", !string.IsNullOrWhiteSpace(ed_Bio.Text) ? ed_Bio.Text.EncodeNonAsciiCharacters() : HelperMethods.GetTranslationText("Not set", DataManager)),
        new Param ("Create_Id", ((UserProfile)_parentPage)?.MultiUser != null ? ((UserProfile)_parentPage).MultiUser.MultiUserId : DataManager.MultiUser.MultiUserId),
        }, InsertBioComplete);
      }
      else
      {
        // Only the last entry of config is updated, even if the list holds several.
        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Update_Generic_Configuration", new List<Param>(){
        new Param ("Id", config.Last().Id),
        new Param ("Parent_Id", DataManager.MultiUser.MultiUserId),
        new Param ("Generic_Configuration_Table_Id", 2),
        new Param ("Generic_Configuration_Key_Id", 221),
        new Param ("Value", !string.IsNullOrWhiteSpace(ed_Bio.Text) ? ed_Bio.Text.EncodeNonAsciiCharacters() : HelperMethods.GetTranslationText("Not set", DataManager)),
        new Param ("Amend_Id", DataManager.MultiUser.MultiUserId),
        }, UpdateBioComplete);
      }
    }

    private void InsertBioComplete(IAsyncResult result)
    {
      try
      {
        List<NewIdObj> newid = DataManager.DataAccess.GetList<NewIdObj>(result, true, null);
        // Proceeds only when a list is returned and its first id is positive; an empty list throws
        // here and reaches the catch block.
        if (newid != null && newid[0].NewId > 0)
        {
          // Recording the new id in the shared list makes a later save from the same parent take
          // the update path.
          if (config == null) { config = new List<Generic_Configuration>(); }
          config.Add(new Generic_Configuration{
            Id = newid[0].NewId,
            Generic_Configuration_Key_Id = 221,
            Generic_Configuration_Table_Id = 2,
            Value = ed_Bio.Text.EncodeNonAsciiCharacters(),
            Parent_Id =  DataManager.MultiUser.MultiUserId,
          });

          // UI changes are marshalled to the main thread, as Xamarin.Forms requires for controls
          // touched from a callback.
          Device.BeginInvokeOnMainThread(async () =>
          {
            ((UserProfile)_parentPage).lbl_Bio.Text = ed_Bio.Text.ConvertUnicode();
            ((UserProfile)_parentPage).ProfileBio = ed_Bio.Text.ConvertUnicode();
            await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Saved bio successfully", DataManager) + "!", HelperMethods.GetTranslationText("Close", DataManager));
            // The page is popped only after the user dismisses the alert.
            await Navigation.PopAsync();
          });
        }
      }
      catch (Exception ex)
      {
        // Any failure goes to the shared handler, and the parent page and this page are left
        // unchanged.
        DataManager.GenericFaultHandling(ex);
      }
    }

    private void UpdateBioComplete(IAsyncResult result)
    {
      try
      {
        // The returned list is discarded; the read completes the call, and an exception from it
        // skips the UI update and goes to the handler.
        DataManager.DataAccess.GetList<NewIdObj>(result, true, null);
        Device.BeginInvokeOnMainThread(async () =>
        {
          ((UserProfile)_parentPage).lbl_Bio.Text = ed_Bio.Text.ConvertUnicode();
          ((UserProfile)_parentPage).ProfileBio = ed_Bio.Text.ConvertUnicode();
          await DisplayAlert(HelperMethods.GetTranslationText("Notice", DataManager), HelperMethods.GetTranslationText("Saved bio successfully", DataManager) + "!", HelperMethods.GetTranslationText("Close", DataManager));
          await Navigation.PopAsync();
        });
      }
      catch (Exception ex)
      {
        DataManager.GenericFaultHandling(ex);
      }
    }
  }
}
