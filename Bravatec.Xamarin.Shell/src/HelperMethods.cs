using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms.Menu;
using HtmlAgilityPack;
using System.Linq;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Derives from the Forms-level HelperMethods, so callers that go through this type also reach
    /// the base class's static members, such as GetUrl used below.
    /// </summary>
    public class HelperMethods : Bravatec.Xamarin.Forms.HelperMethods
    {
        public static DataManager GetDataManager()
        {
            try
            {
                // The menu's stored data manager is cast to this project's DataManager. Any
                // exception, including an InvalidCastException when the stored object is another
                // type, is swallowed and yields null, so callers must handle null.
                return (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
            }
            catch { return null; }
        }

        public static string StripHtmlFromString(string HtmlString)
        {
            if (string.IsNullOrEmpty(HtmlString))
                return "";

            // The lazy pattern matches from each '<' to the nearest '>', so "<b>Hi</b>" becomes
            // "Hi". A '<' with no later '>' stays in place. Because '.' does not match a newline,
            // a tag that spans lines is not removed.
            return Regex.Replace(HtmlString, "<.*?>", "");
        }

        public static string StripUniCodeFromString(string UniCodeString)
        {
            if (string.IsNullOrEmpty(UniCodeString))
                return "";

            return Regex.Replace(UniCodeString, @"\\u[0-9A-Fa-f]{4}", "");            
        }

        public static string GetTranslationText(string Input, DataManager dataManager)
        {
            // The lookup key is the lower-cased input, so TranslateTerms keys must be stored in
            // lower case to match. The replacement value is returned with its own casing.
            var lowercase = Input.ToLower();
            // Translation applies only when the multi-user MultiId equals this one value. Any
            // other account, or a missing manager or user, gets Input back unchanged.
            if (dataManager == null || dataManager.MultiUser == null || dataManager.MultiUser.MultiId != 120246)
                return Input;            

            // A missing dictionary or an absent key also returns Input unchanged, with its
            // original casing and not the lower-cased key.
            if (dataManager.Options.TranslateTerms == null || !dataManager.Options.TranslateTerms.Keys.Contains(lowercase))
                return Input;

            return dataManager.Options.TranslateTerms[lowercase];

        }

        /// <summary>
        /// Builds one ContentPage for the item, fills it according to NewsType, and pushes it at
        /// the end. Video, Text, Image, RSS and Audio get content. Any other type, and audio on
        /// platforms other than iOS and Android, still push an empty, untitled page.
        /// </summary>
        public static void OpenNewsItem(DataManager placeholderData, NewsWithReadFlag n)
        {            
            // Show the full article
            var cp = new ContentPage();
            // The back button and navigation bar are shown only on iOS and hidden on every other
            // platform.
            NavigationPage.SetHasBackButton(cp, Device.RuntimePlatform == Device.iOS);
            NavigationPage.SetHasNavigationBar(cp, Device.RuntimePlatform == Device.iOS);
            // One button instance is shared by the text/image/RSS branch and all audio branches.
            // Its Text is compared again in each click handler to choose the action, so changing
            // either label string breaks that check.
            var showNewsFeed = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                BackgroundColor = placeholderData.Options.Primary,
                TextColor = Color.White,
                FontSize = 14,
                Margin = new Thickness(5, 5, 5, 10),
                Text = n.NewsType == "RSS" ? "Go To Article" : "Show News Feed"
            };

            string s_Html = "";

            // Matching is on exact, case-sensitive strings, so "rss" would fall to the default
            // case.
            switch (n.NewsType)
            {
                case "Video":
                    // NewsContent is converted to a WebViewSource through the implicit string
                    // conversion, so it is loaded as a URL.
                    var video = new WebView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Source = (WebViewSource)n.NewsContent
                    };
                    cp.Title = n.NewsTitle;
                    cp.Content = video;
                    break;
                case "Text":
                case "Image":
                case "RSS":

                    // Header Grid
                    var headerGrid = new Grid()
                    {
                        BackgroundColor = Color.White
                    };
                    // Row 0 holds the header, row 1 the star-sized web view, and row 2 the
                    // optional button. Controls added without a row index go to row 0.
                    headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    // Initials come from the first letter of the first two space-separated words,
                    // so "Alpha Beta Gamma" gives "AB" and "Editor" gives "E". A blank author
                    // gives an empty avatar. RemoveEmptyEntries guarantees that Substring(0, 1)
                    // has a character to take.
                    var authorSplit = n.Author.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var userAvatar = authorSplit.Length > 0 ? authorSplit[0].Substring(0, 1) : "";
                    if (authorSplit.Length > 1)
                    {
                        userAvatar += authorSplit[1].Substring(0, 1);
                    }
                    var avatarButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = 44,
                        WidthRequest = 44,
                        CornerRadius = 22,
                        BorderColor = Color.Transparent,
                        BorderWidth = 0,
                        BackgroundColor = Color.FromHex("C9005C"),
                        TextColor = Color.White,
                        FontSize = 11,
                        Margin = new Thickness(5, 10, 5, 5),
                        Text = userAvatar
                    };
                    // The avatar and the details stack share row 0. The stack's left margin of 60
                    // clears the 44-wide button plus its 5-unit side margins.
                    headerGrid.Children.Add(avatarButton);
                    //Details Stack
                    var detailsStack = new StackLayout()
                    {
                        Margin = new Thickness(60, 5, 0, 0),
                        Spacing = 3,
                        BackgroundColor = Color.White
                    };
                    headerGrid.Children.Add(detailsStack);
                    // RSS titles are shown as received, while the other types pass through
                    // DecodeEncodedNonAsciiCharacters. The author label below follows the same
                    // split.
                    detailsStack.Children.Add(new Label()
                    {
                        TextColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.Start,
                        FontSize = 16,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = n.NewsType == "RSS" ? n.NewsTitle : n.NewsTitle.DecodeEncodedNonAsciiCharacters(),
                        FontFamily = placeholderData.Options.TextFamilyBold
                    });
                    detailsStack.Children.Add(new Label()
                    {
                        TextColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.Start,
                        FontSize = 14,
                        Text = n.NewsType == "RSS" ? n.Author : n.Author.DecodeEncodedNonAsciiCharacters(),
                        FontFamily = placeholderData.Options.TextFamilyLight
                    });
                    // Day, full month name (spelled by the current culture), year and 24-hour
                    // time, with a bottom margin separating it from the divider.
                    detailsStack.Children.Add(new Label()
                    {
                        TextColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.Start,
                        FontSize = 14,
                        Text = n.CreateDate.ToString("dd MMMM yyyy HH:mm"),
                        FontFamily = placeholderData.Options.TextFamilyLight,
                        Margin = new Thickness(0, 0, 0, 10)
                    });
                    // The divider sits in row 0 with VerticalOptions End, which draws it along the
                    // bottom edge of the header.
                    headerGrid.Children.Add(new BoxView { BackgroundColor = placeholderData.Options.DarkGrey, HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Margin = new Thickness(2) });

                    // The page's HTML shell with inline CSS. The dividerLine class is used by the
                    // caption separator below.
                    s_Html = "<html><head><style type=\"text/css\"> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } .dividerLine { width:97%; height:1px; background:#CCCCCC; margin: 10px 5px; } </style></head><body>";
                    
                    // Text content goes through EncodeNonAsciiCharacters here, and the whole
                    // document is later passed through DecodeEncodedNonAsciiCharacters when set as
                    // the web view source.
                    if (n.NewsType == "Text")
                        s_Html += n.NewsContent.EncodeNonAsciiCharacters();
                    else if (n.NewsType == "Image")
                        s_Html += "<img src=\"" + GetUrl(n.NewsContent) + "\" style=\"width:100%;\" />";
                    else if (n.NewsType == "RSS")
                    {
                        // RSS bodies get these two character substitutions before being appended.
                        // Only the first entry of ImageUrls is added, after a spacer.
                        s_Html += n.NewsContent.Replace("â","'").Replace("Â","£");
                        if (n.ImageUrls.Count > 0)
                        {
                            s_Html += "<div style=\"margin-top:20px\"></div>";
                            s_Html += "<img src=\"" + n.ImageUrls[0] + "\" style=\"width:100%;\" />";
                        }
                    }

                    // A caption adds a divider, then one entry per non-empty line. Lines starting
                    // with "http" become links whose href value is unquoted and whose text is the
                    // URL itself. Other lines are wrapped in divs with bottom spacing.
                    if (!string.IsNullOrWhiteSpace(n.Caption))
                    {
                        s_Html += "<div class=\"dividerLine\"></div>";
                        foreach (var s in n.Caption.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (s.StartsWith("http"))
                            {
                                s_Html += "<a href=" + s + ">" + s + "</a>";
                            }
                            else
                            {
                                s_Html += "<div style=\"margin-bottom:10px\">" + s + "</div>";
                            }
                        }
                    }
                    

                    s_Html += "</body></html>";

                    // iOS uses CustomWKWebView and other platforms MyWebView with
                    // OpenLinksInNewTab. Both go into row 1 of the header grid with the same
                    // oversized 5000 size request.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        var webView = new Bravatec.Xamarin.Forms.CustomWKWebView
                        {
                            Source = new HtmlWebViewSource
                            {
                                Html = s_Html.DecodeEncodedNonAsciiCharacters()
                            },
                            HeightRequest = 5000,
                            WidthRequest = 5000,
                            BackgroundColor = Color.Black
                        };
                        headerGrid.Children.Add(webView, 0, 1);
                    }
                    else
                    {
                        var webView = new Bravatec.Xamarin.Forms.MyWebView
                        {
                            Source = new HtmlWebViewSource
                            {
                                Html = s_Html.DecodeEncodedNonAsciiCharacters()
                            },
                            HeightRequest = 5000,
                            WidthRequest = 5000,
                            BackgroundColor = Color.Black,
                            OpenLinksInNewTab = true
                        };
                        headerGrid.Children.Add(webView, 0, 1);
                    }                                        
                    
                    cp.Title = n.NewsTitle;
                    // The button is shown unless MultiUserId equals this one value, and RSS items
                    // always get it. When MultiUser is null the ?. comparison is null != value,
                    // which is true, so the button appears.
                    if (placeholderData.MultiUser?.MultiUserId != 2090299 || n.NewsType == "RSS")
                    {
                        headerGrid.Children.Add(showNewsFeed,0,2);

                        // "Go To Article", which only RSS items carry, opens n.Url in a plain
                        // WebView page. The Uri constructor throws if the URL is not absolute. Any
                        // other label pushes a NewsPage with 0 and this item's NewsId.
                        showNewsFeed.Clicked += (object sender, EventArgs e2) =>
                        {
                            if (showNewsFeed.Text == "Go To Article")
                            {
                                var cp2 = new ContentPage
                                {
                                    Title = "Industry News",
                                    Content = new WebView
                                    {
                                        Source = new Uri(n.Url, UriKind.Absolute)
                                    }
                                };
                                Application.Current.MainPage.Navigation.PushAsync(cp2);
                            }
                            else
                                Application.Current.MainPage.Navigation.PushAsync(new NewsPage(placeholderData, 0, n.NewsId));
                            showNewsFeed.IsEnabled = false;
                            System.Threading.Tasks.Task.Delay(500);
                            showNewsFeed.IsEnabled = true;
                        };
                    }
                    cp.Content = headerGrid;
                    break;
                case "Audio":
                    // On iOS, audio is played through a short-lived SSO link. A stored procedure
                    // records a key of the form SingleId;MultiUserId;newsmedia;NewsId with a
                    // 30-second expiry, using 0 for each missing user, so with neither user and
                    // NewsId 42 the key is "0;0;newsmedia;42". The callback then builds the
                    // player. If the callback runs after the push at the end of this method, the
                    // page is shown empty until then.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        placeholderData.DataAccess.CallProcedure(placeholderData.SessionId, "Insert_SSO", 
                            new List<Param>() 
                            { 
                                new Param("Client_Guid", "App to AzureMedia Handler"), 
                                new Param("Key", string.Format("{0};{1};newsmedia;{2}", placeholderData.SingleUser != null ? placeholderData.SingleUser.SingleId.ToString() : "0" , placeholderData.MultiUser == null ? "0" : placeholderData.MultiUser.MultiUserId.ToString() , n.NewsId)), 
                                new Param("Expiry_Seconds", 30) 
                            }
                        , ar =>
                        {
                            // A null or empty SSO result returns without building anything,
                            // leaving the pushed page blank.
                            var ObjSSO = placeholderData.DataAccess.GetList<SSO>(ar,true,null);
                            if (ObjSSO == null || ObjSSO.Count == 0)
                                return;

                            var objSSO = ObjSSO.FirstOrDefault();

                            // The handler link carries the returned Session_Guid as its SSO query
                            // value and is loaded as a plain URL source.
                            var LinkUrl = "https://services.example/handlers/AzureMedia.ashx?SSO=" + objSSO.Session_Guid;
                            // The UI is built on the main thread because the data-access callback
                            // can arrive on another thread.
                            Device.BeginInvokeOnMainThread(()=>
                            {
                                var grid = new Grid
                                {                                    
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand
                                };
                                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star)});
                                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)});
                                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                var video = new WebView
                                {
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Source = LinkUrl
                                };
                                grid.Children.Add(video);

                                // Same account check as the text branch, without the RSS
                                // exception. Audio is never RSS, so the button always reads "Show
                                // News Feed" here.
                                if(placeholderData.MultiUser?.MultiUserId != 2090299)
                                {
                                    grid.Children.Add(showNewsFeed, 0, 1);
                                    showNewsFeed.Clicked += (object sender, EventArgs e2) =>
                                    {
                                        if (showNewsFeed.Text == "Go To Article")
                                        {
                                            var cp2 = new ContentPage
                                            {
                                                Title = "Industry News",
                                                Content = new WebView
                                                {
                                                    Source = new Uri(n.Url, UriKind.Absolute)
                                                }
                                            };
                                            Application.Current.MainPage.Navigation.PushAsync(cp2);
                                        }
                                        else
                                            Application.Current.MainPage.Navigation.PushAsync(new NewsPage(placeholderData, 0, n.NewsId));
                                        showNewsFeed.IsEnabled = false;
                                        System.Threading.Tasks.Task.Delay(500);
                                        showNewsFeed.IsEnabled = true;
                                    };
                                }
                                // Title and content are set on the already created page object, so
                                // they replace whatever it showed when pushed.
                                cp.Title = n.NewsTitle;
                                cp.Content = grid;
                            });


                        });
                    }
                    else
                    {
                        // Show HTML Body in webview for Android
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // Android has no native header grid for audio, so the title, author
                            // and date are written into the HTML itself, using the same CSS shell
                            // as the text branch.
                            s_Html = "<html><head><style type=\"text/css\"> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } .dividerLine { width:97%; height:1px; background:#CCCCCC; margin: 10px 5px; } </style></head><body>" + "<div style=\"font-size:18px;\"><strong>" + n.NewsTitle.DecodeEncodedNonAsciiCharacters() + "</strong></div>" + "<div><span>Author: </span><span><strong>" + n.Author.DecodeEncodedNonAsciiCharacters() + "</strong></span></div>" + "<div style=\"font-size:12px;margin:4px 0;\">" + n.CreateDate.ToString("dd MMMM yyyy HH:mm") + "</div>" + "<div class=\"dividerLine\"></div>";

                            // A standard HTML audio element with controls, whose source is
                            // NewsContent, so audio items store a playable address there.
                            s_Html += "<audio style=\"width: 100 %; max - height:80px; margin: 5px; \" controls=\"\"><source src=\"" + n.NewsContent + "\""+ "/></audio>";
                            if(!string.IsNullOrWhiteSpace(n.Caption))
                            {
                                s_Html += "<div class=\"dividerLine\"></div>";
                                // Unlike the text branch, the caption is inserted as one raw
                                // block, without splitting lines or turning links into anchors.
                                s_Html += "<div>" + n.Caption + "</div>";
                            }
                            s_Html += "</body></html>";

                            // Any exception while building the layout is swallowed, so on failure
                            // the pushed page simply stays empty.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    var videoGrid = new Grid
                                    {                                
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand
                                    };
                                    
                                    videoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                    videoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                                    videoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                                    var video = new WebView
                                    {
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        HorizontalOptions = LayoutOptions.FillAndExpand
                                    };
                                    video.Source = new HtmlWebViewSource
                                    {
                                        Html = s_Html
                                    };
                                    // The oversized request lets the web view take the whole star
                                    // row above the button row.
                                    video.HeightRequest = 5000;
                                    video.WidthRequest = 5000;

                                    cp.Title = n.NewsTitle;
                                    videoGrid.Children.Add(video);

                                    if (placeholderData.MultiUser?.MultiUserId != 2090299)
                                    {
                                        videoGrid.Children.Add(showNewsFeed,0,1);
                                        showNewsFeed.Clicked += (object sender, EventArgs e2) =>
                                        {
                                            if (showNewsFeed.Text == "Go To Article")
                                            {
                                                var cp2 = new ContentPage
                                                {
                                                    Title = "Industry News",
                                                    Content = new WebView
                                                    {
                                                        Source = new Uri(n.Url, UriKind.Absolute)
                                                    }
                                                };
                                                Application.Current.MainPage.Navigation.PushAsync(cp2);
                                            }
                                            else
                                                Application.Current.MainPage.Navigation.PushAsync(new NewsPage(placeholderData, 0, n.NewsId));
                                            showNewsFeed.IsEnabled = false;
                                            System.Threading.Tasks.Task.Delay(500);
                                            showNewsFeed.IsEnabled = true;
                                        };
                                    }
                                    cp.Content = videoGrid;
                                }
                                catch (Exception) { }
                            });
                        }
                    }
                    break;
                default:
                    break;
            }

            // Runs for every NewsType, including unknown ones. The page is queued on the main
            // thread even when its content is still to be filled in by the iOS audio callback.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(cp));
        }

        /// <summary>
        /// Converts simple HTML into styled Spans. Each top-level element with zero or one child
        /// becomes one Span of its inner text plus a newline. An element with several children
        /// yields one Span per child, styled by the child's tag. For example, "&lt;p&gt;Hi
        /// &lt;strong&gt;there&lt;/strong&gt;&lt;/p&gt;" gives a plain "Hi " and a bold "there\n".
        /// </summary>
        public static FormattedString HtmltoFormattedString(string Content)
        {
            FormattedString transformed = new FormattedString();
            // Every "&nbsp" occurrence is turned into a line break tag before parsing.
            Content = Content.Replace("&nbsp", "<br />");
            var doc = new HtmlDocument();
            // Bare text or inline markup is wrapped in a paragraph so it becomes an element node.
            // The ordinal "<p" test also treats content starting with "<pre" as already wrapped.
            if (!Content.StartsWith("<p", StringComparison.Ordinal))
            {
                Content = "<p>" + Content + "</p>";
            }
            doc.LoadHtml(Content.DecodeEncodedNonAsciiCharacters());
            string text = "";
            // Only element children of the document node are taken, so text sitting outside every
            // top-level element is dropped.
            var nodes = doc.DocumentNode.ChildNodes.Elements().ToList();
            for (int i = 0; i < nodes.Count(); i++)
            {
                // This text, plus a newline, is used only on the single-Span path in the else
                // branch below.
                text = nodes[i].InnerText + "\n";
                FontAttributes att = FontAttributes.None;                
                TextDecorations dec = TextDecorations.None;
                Color color = Color.Black;
                // A top-level element counts as bold only when its outer HTML begins with exactly
                // "<strong>".
                if (nodes[i].OuterHtml.StartsWith("<strong>", StringComparison.CurrentCulture))
                {
                    att = FontAttributes.Bold;                    
                }
                // With more than one child, each child becomes its own Span. The else branch sets
                // no colour, leaving the Span default.
                if (nodes[i].HasChildNodes && nodes[i].ChildNodes.Count > 1)
                {
                    for (int j = 0; j < nodes[i].ChildNodes.Count(); j++)
                    {
                        var innerText = nodes[i].ChildNodes[j].InnerText;
                        // Recognised tags reset all three style values. Any other name, such as
                        // "br" or "span", keeps the style left by the previous child, or by the
                        // bold check above for the first child.
                        switch (nodes[i].ChildNodes[j].Name)
                        {
                            case "u":
                                dec = TextDecorations.Underline;
                                att = FontAttributes.None;
                                color = Color.Black;
                                break;
                            case "#text":
                                dec = TextDecorations.None;
                                att = FontAttributes.None;
                                color = Color.Black;
                                break;
                            case "em":
                                dec = TextDecorations.None;
                                att = FontAttributes.Italic;
                                color = Color.Black;
                                break;
                            case "strong":
                                dec = TextDecorations.None;
                                att = FontAttributes.Bold;
                                color = Color.Black;
                                break;
                            case "a":
                                dec = TextDecorations.Underline;
                                att = FontAttributes.None;
                                color = Color.Blue;
                                break;
                            // Lists that are direct children become a leading newline plus one
                            // "•"-prefixed line per child node, so <ul><li>A</li><li>B</li></ul>
                            // gives "\n•A\n•B\n".
                            case "ul":
                            case "ol":
                                dec = TextDecorations.None;
                                att = FontAttributes.None;
                                color = Color.Black;
                                innerText = "\n";
                                foreach (var node in nodes[i].ChildNodes[j].ChildNodes)
                                {
                                    innerText += "•" + node.InnerText + "\n";
                                }
                                break;
                            // A nested paragraph contributes only its list children. Its other
                            // text is discarded, because innerText is cleared and only the ul and
                            // ol cases append to it.
                            case "p":
                                innerText = "";
                                for (int k = 0; k < nodes[i].ChildNodes[j].ChildNodes.Count; k++)
                                {
                                    switch (nodes[i].ChildNodes[j].ChildNodes[k].Name)
                                    {
                                        case "ul":
                                            dec = TextDecorations.None;
                                            att = FontAttributes.None;
                                            color = Color.Black;
                                            foreach (var node in nodes[i].ChildNodes[j].ChildNodes[k].ChildNodes)
                                            {
                                                // Here bullets get a following space ("• A"), unlike
                                                // the direct-child list case, and the list ends with
                                                // an extra blank line.
                                                innerText += "• " + node.InnerText + "\n";
                                            }
                                            innerText += "\n";
                                            break;
                                        case "ol":
                                            dec = TextDecorations.None;
                                            att = FontAttributes.None;
                                            color = Color.Black;
                                            int number = 1;
                                            foreach (var node in nodes[i].ChildNodes[j].ChildNodes[k].ChildNodes)
                                            {
                                                // Ordered items are numbered from 1, so two items
                                                // give "1. A\n2. B\n\n".
                                                innerText += number + ". " + node.InnerText + "\n";
                                                number++;
                                            }
                                            innerText += "\n";
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                break;
                            default:
                                break;
                        }
                        // The last child gets a trailing newline, so the next top-level element
                        // starts on its own line.
                        if(j == nodes[i].ChildNodes.Count - 1)
                        {
                            innerText += "\n";
                        }
                        transformed.Spans.Add(new Span {
                            Text = innerText,
                            TextColor = color,
                            FontAttributes = att,
                            TextDecorations = dec
                        });
                    }
                }
                else
                    transformed.Spans.Add(new Span
                    {
                        Text = text,
                        FontAttributes = att,                        
                        TextDecorations = dec
                    });
            }

            return transformed;
        }
    }
}
