/*
 * Verifies at startup that the installed package name matches the build variant, then roots
 * navigation at the profession selection page and adds one secondary toolbar item that opens an
 * action sheet. The sheet's entries come from a shared list that pages can grow or shrink by entry
 * text while the app runs. The toolbar command reads that list each time it is tapped, so changes
 * appear on the next tap. A size handler narrows or centres the middle column of a three-column
 * grid.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using static ProfQuizMobileXF.Config;

namespace ProfQuizMobileXF
{
    public partial class App : Application
    {
        /// <summary>
        /// Entries are identified only by their Text. The toolbar command reads this list, and
        /// MayAddToolbarOption and MayRemoveToolbarOption change it.
        /// </summary>
        private List<ActionSheetOption> OptionsMenue;

        public App()
        {
            InitializeComponent();

            // Runs before MainPage is set, so a mismatched build throws out of the constructor
            // before any page is created.
            CheckBuildOptions();

            // The root page of your application
            MainPage = new NavigationPage(new PageProfessionSel())
            {
                BarBackgroundColor = TitleBarColor,
                BarTextColor = Color.White,
            };

            // Create Options as a global variable, so it can be changed later by each view.
            OptionsMenue = new List<ActionSheetOption>()
                {
                    new ActionSheetOption("Feedback senden",   async () => 
                    { 
                        // The last entry of the navigation stack is the visible page. Skipping
                        // when feedback is already on top avoids stacking a second feedback page.
                        if (MainPage.Navigation.NavigationStack.Last().GetType() != typeof(PageFeedback)) 
                        {
                            string Params = "";
                            if (MainPage.Navigation.NavigationStack.Last().GetType() == typeof(PageGame))
                            {
                                // Adds the game page's current question id to the context, for
                                // example ", QiD=42".
                                Params = ", QiD=" + ((PageGame)MainPage.Navigation.NavigationStack.Last()).CurrentQiD.ToString();
                            }

                            // The result is the visible page's full type name plus any Params,
                            // wrapped in "(Screen=...)". It is passed to PageFeedback as context.
                            string Info = $"(Screen={MainPage.Navigation.NavigationStack.Last().GetType().ToString()}{Params})";
                            await MainPage.Navigation.PushAsync(new PageFeedback(Info));
                        }  
                    }),
                    new ActionSheetOption("Info / Über",       async () => 
                    {
                        if (MainPage.Navigation.NavigationStack.Last().GetType() != typeof(PageAbout))
                        {
                            await MainPage.Navigation.PushAsync(new PageAbout());
                        } 
                        else
                        {
                            await MainPage.DisplayAlert("Schon da", "Info / Über wird bereits angezeigt!", "OK");
                        }
                    }),
                };
            // Second item in Options
            OptionsMenue.Insert(1,
                new ActionSheetOption("Hilfe zur Antworten-Auswertung",async ()=> 
                {
                    // Inserted at index 1, so the sheet lists feedback, help, then info. As with
                    // feedback, the help page is pushed only when it is not already on top.
                    if (MainPage.Navigation.NavigationStack.Last().GetType() != typeof(PageGameHelp)) 
                    {
                        await MainPage.Navigation.PushAsync(new PageGameHelp());
                    }
                })
            );


            // MainItem - always
            MainPage.ToolbarItems.Add(new ToolbarItem()
            {
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                Text = "\x22ee", //&#8942, Vertical Elipsis
                Command = new Command(() =>
                {
                    // Options is assigned inside the command, so each tap shows the list's entries
                    // as they are at that moment.
                    UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                    {
                        Options = OptionsMenue,
                        Cancel = new ActionSheetOption("Abbrechen")
                    });
                })
            });
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        /// <summary>
        /// Below 500 wide, both side columns collapse to 0 and the middle takes the full width.
        /// Otherwise the middle is fixed at 650 when the width exceeds 800, else 500, and the two
        /// star columns split what is left. Example: width 700 gives a middle of 500 and sides of
        /// 100 each.
        /// </summary>
        private void myGrid_SizeChanged(object sender, EventArgs e)
        {
            var Grid = (Xamarin.Forms.Grid)sender;
            var NarrowX = 500;
            var WideFromX = 800;
            var WideX = 650;

            // Completly small: Full
            if (Grid.Width < NarrowX)
            {
                Grid.ColumnDefinitions[0].Width = 0;
                Grid.ColumnDefinitions[1].Width = Grid.Width - 0;
                Grid.ColumnDefinitions[2].Width = 0;
            }
            else
            {
                Grid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                Grid.ColumnDefinitions[1].Width = (Grid.Width>WideFromX?WideX:NarrowX);
                Grid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
            }
        }

        //-----------------------------------------------------------
        public void MayAddToolbarOption(ActionSheetOption Option)
        {
            // check by name only once
            if (OptionsMenue.Where(x => x.Text == Option.Text).Count() == 0)
            { 
                // An entry whose text is already present is ignored, so repeated calls from a page
                // keep a single entry.
                OptionsMenue.Add(Option);
            }
        }

        public void MayRemoveToolbarOption(string Text)
        {
            // check by name only once
            if (OptionsMenue.Where(x => x.Text == Text).Count() > 0)
            {
                // Single throws if two entries share the text. MayAddToolbarOption never adds a
                // duplicate text, and the three initial texts differ.
                OptionsMenue.Remove(OptionsMenue.Where(x => x.Text == Text).Single());
            }
        }

        private void CheckBuildOptions()
        {
            // Case-insensitive suffix check against VariantName from Config. On a mismatch it
            // throws BadImageFormatException naming both values.
            if (!AppInfo.PackageName.ToLower().EndsWith(VariantName.ToLower()))
            {
                throw new BadImageFormatException("Illegal Build! - Check varinat and name!\r\n" +
                    $"App with name '{AppInfo.PackageName}' was build as variant '{VariantName}'.");
            }
        }
    
    }
}
