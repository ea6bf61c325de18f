/*
 * Runs the main window. It creates one view model per settings page, exposes commands that reload
 * the configuration after a password check or load a built-in template, and drives an
 * unsaved-changes warning. The warning flag lives in
 * ConfigurationProperties.Default.UnsavedChanges. Page view models report through the Mediator,
 * and AnyPageUnsaved folds those reports into a set of page types, so the flag stays on while any
 * page still differs. _changedPage is written by the static AnyPropertyChanged event and consumed
 * by the next UnsavedChanges message, so a page's property change has to come before its report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalraNo.Commands;
using DalraNo.Helpers.Mediator;
using DalraNo.Helpers.Password;
using DalraNo.Infrastructure;
using DalraNo.Pages;
using DalraNo.ViewModels.Abstraction;
using ConfigurationProperties = DalraNo.Configuration.ConfigurationProperties;

namespace DalraNo.ViewModels
{
    internal class MainViewModel : ObservableObject
    {
        private const string WarningIconResourcePath = "pack://application:,,,/DalraNo;component/Resources/warning_icon.png";
        
        private readonly string _templatesDirectoryPath;
        /// <summary>
        /// Holds the page types whose last report was true. It is keyed by type, so two instances
        /// of one page class share a single entry.
        /// </summary>
        private readonly HashSet<Type> _pagesWithUnsavedChanges = new();
        /// <summary>
        /// Holds the type of the last non-main ObservableObject that raised a change. Null marks
        /// the next UnsavedChanges message as having no page behind it.
        /// </summary>
        private Type? _changedPage;
        
        /// <summary>
        /// If this is left null, a configuration load throws NullReferenceException after loading.
        /// A template load instead shows that exception in its error box.
        /// </summary>
        public Frame? NavigationFrame { get; set; }

        public MainViewModel()
        {
            InputPage = new InputPageViewModel();
            OutputPage = new OutputPageViewModel();
            GeneralPage = new GeneralPageViewModel();
            DatabasePage = new DatabasePageViewModel();
            GndPage = new GndPageViewModel();
        
            // Example: a base directory of C:\App\ gives C:\App\Configuration\Templates.
            _templatesDirectoryPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration"), "Templates");
        
            LoadConfigButtonCommand = new DelegateCommand(() => { OnLoadConfigurationButtonClick(); });
            LoadTemplateCommand = new ParameterCommand<string>(OnLoadTemplateMenuItemClicked);
            // Every page's change check reaches the warning through this handler; the cast assumes
            // the message payload is always a bool. A page judges only its own settings, so the
            // verdict is kept for the kind of page whose setter just ran, whichever instance the
            // window made, and the warning shows while any page differs; a message with no page
            // behind it (load, save, discard) clears them all.
            ObservableObject.AnyPropertyChanged += (sender, _) => _changedPage = sender is MainViewModel ? _changedPage : sender?.GetType();
            Mediator.Instance.Register(o => WarningVisibility = AnyPageUnsaved((bool)o), ViewModelMessages.UnsavedChanges);
        }

        public InputPageViewModel InputPage { get; }
        public OutputPageViewModel OutputPage { get; }
        public GeneralPageViewModel GeneralPage { get; }
        public DatabasePageViewModel DatabasePage { get; }
        public GndPageViewModel GndPage { get; }
        public ICommand LoadConfigButtonCommand { get; }
        public ICommand LoadTemplateCommand { get; }

        /// <summary>
        /// Reads and writes the shared configuration flag directly, so any code that sets that flag
        /// changes what this property returns.
        /// </summary>
        public bool WarningVisibility
        {
            get => ConfigurationProperties.Default.UnsavedChanges;
            set
            {
                // PropertyChanged is raised only when the flag actually flips, so repeated true
                // reports do not renotify the view.
                if (!ConfigurationProperties.Default.UnsavedChanges.Equals(value))
                {
                    ConfigurationProperties.Default.UnsavedChanges = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Example: Gnd reports true, so the set becomes {Gnd} and the result is true. Output then
        /// reports false, which leaves the set unchanged and still true. Gnd reports false, which
        /// empties the set and gives false. With _changedPage null, the set is emptied whatever the
        /// payload, and the result is false.
        /// </summary>
        private bool AnyPageUnsaved(bool unsaved)
        {
            if (_changedPage == null)
                _pagesWithUnsavedChanges.Clear();
            else if (unsaved)
                _pagesWithUnsavedChanges.Add(_changedPage);
            else
                _pagesWithUnsavedChanges.Remove(_changedPage);
            // Resetting here means a later message with no property change before it counts as
            // page-less and clears every entry.
            _changedPage = null;
            return _pagesWithUnsavedChanges.Count > 0;
        }

        /// <summary>
        /// Each read builds a new BitmapImage from the pack URI resource.
        /// </summary>
        public BitmapImage WarningIcon => new BitmapImage(new Uri(WarningIconResourcePath));

        /// <summary>
        /// Loads only when the dialog returned true and the password verifies. Cancelling or
        /// entering a wrong password does nothing and shows no message.
        /// </summary>
        private void OnLoadConfigurationButtonClick()
        {
            var passwordDialog = new PasswordDialog();
            passwordDialog.ShowDialog();

            if ((passwordDialog.DialogResult is true) && PasswordVerifier.VerifyPassword(passwordDialog.SecretPassword))
            {
                ConfigurationManager.LoadConfiguration();
                // Refreshing the frame reloads the current page, so its bindings read the newly
                // loaded values.
                NavigationFrame!.Refresh();
            }
        }

        /// <summary>
        /// Exceptions from the confirmation, the load or the refresh are caught and shown in an
        /// error box instead of propagating. An unknown templateType passes a null resource name on
        /// to the load.
        /// </summary>
        private void OnLoadTemplateMenuItemClicked(string templateType)
        {
            try
            {
                var result = MessageBox.Show("Are you sure you want to load the default template?\nAll fields will be overwritten!", 
                                             "Loading default template", 
                                   MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result is MessageBoxResult.Yes)
                {
                    ConfigurationManager.LoadTemplateConfiguration(GetTemplateResourceName(templateType));
                    NavigationFrame!.NavigationService.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Error while loading default template configuration.\n\nError: {ex.Message}", 
                    "Loading template eror", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Maps a template key to an embedded resource name. Any other key, including one differing
        /// only in case, yields null.
        /// </summary>
        private string? GetTemplateResourceName(string templateType) => templateType switch
        {
            "TCP_GND" => "DalraNo.Configuration.Templates.DefaultTCPWithGND.json",
            "TCP_NoGND" => "DalraNo.Configuration.Templates.DefaultTCPNoGND.json",
            "SP_GND" => "DalraNo.Configuration.Templates.DefaultSPWithGND.json",
            "SP_NoGND" => "DalraNo.Configuration.Templates.DefaultSPNoGND.json",
            _ => null
        };
    }
}
