/*
 * Holds one navigation entry: a title, icon, page, optional project and nested sub-items. A linked
 * Project supplies the displayed title; otherwise the stored title is shown. Setting a new
 * hyperlink clears the page, so a hyperlink entry holds no content.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Meziantou.WpfFontAwesome;
using RalraTia.Client.WPF.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Models
{
    public class NavigationViewItemModel : ViewModelBase
    {
        private string title;

        public FontAwesomeRegularIcon Icon { get; set; }

        /// <summary>
        /// When Project is set, its Name is returned even after a title was assigned; the assigned
        /// value shows only while Project is null.
        /// </summary>
        public string Title
        {
            get
            {
                var proj = this.Project;
                string t;
                if (proj != null)
                {
                    t = proj.Name;
                }
                else
                {
                    t = title;
                }
                return t;
            }
            set
            {
                this.title=value;
                this.OnPropertyChanged(b => b.Title);
            }
        }

        public Page Content { get; set; }

        public Project Project { get; set; }

        bool _IsExpanded = true;
        /// <summary>
        /// Starts expanded; notifies only on an actual change.
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    this.OnPropertyChanged(b => b.IsExpanded);
                }
            }
        }

        string _HyperlinkUrl { get; set; }

        public string HyperlinkUrl
        {
            get { return _HyperlinkUrl; }
            set
            {
                if (value != _HyperlinkUrl)
                {
                    _HyperlinkUrl = value;
                    this.OnPropertyChanged(b => b.HyperlinkUrl);
                    // A new URL drops any page, so the entry acts as a link and not as content.
                    Content = null;
                }
            }
        }

        /// <summary>
        /// True whenever HyperlinkUrl is non-empty.
        /// </summary>
        public bool IsHyperlink
        {
            get
            {
                return (string.IsNullOrEmpty(this.HyperlinkUrl)) ? false : true;
            }
        }

        public SmartCollection<NavigationViewItemModel> SubItems { get; set; } = new SmartCollection<NavigationViewItemModel>();

    }
}
