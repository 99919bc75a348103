// Stand-in for the start-page library that HYSYSStartPage shows, which is not in this repository.
// It is a plain WPF UserControl with only the members that the control calls. It lays out the
// title, each link group's title and links, and each RSS feed's title, and lays them out again
// whenever the host changes them. Clicking a link calls its ClickAction with that link; clicking a
// feed raises OpenRssLink with the feed's FeedUri. It leaves out the real page's look, and it
// fetches and shows no feed items: FeedUpdateFrequency is only held.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AspenTech.Visualisation.Controls.StartPage
{
  public class StartPage : UserControl
  {
    StackPanel m_Panel;
    String m_strTitle;

    public StartPage()
    {
      RssFeeds.CollectionChanged += (sender, e) => ShowPage();
      LinkGroups.CollectionChanged += (sender, e) =>
      {
        if (e.NewItems != null)
        {
          foreach (LinkGroup group in e.NewItems) group.Changed += ShowPage;
        }
        ShowPage();
      };
    }

    public String Title
    {
      get { return m_strTitle; }
      set { m_strTitle = value; ShowPage(); }
    }

    /// <summary>
    /// Milliseconds between feed reloads; held only, as this stand-in fetches no feeds.
    /// </summary>
    public double FeedUpdateFrequency { get; set; }

    public ObservableCollection<RssFeed> RssFeeds { get; } = new ObservableCollection<RssFeed>();

    public ObservableCollection<LinkGroup> LinkGroups { get; } = new ObservableCollection<LinkGroup>();

    public event EventHandler<OpenRssLinkEventArgs> OpenRssLink;

    public void InitializeComponent()
    {
      m_Panel = new StackPanel { Margin = new Thickness(12) };
      Content = new ScrollViewer { Content = m_Panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
      ShowPage();
    }

    /// <summary>
    /// Lays the whole page out again from the title, the link groups and the feeds.
    /// </summary>
    void ShowPage()
    {
      if (m_Panel == null)
      {
        return;
      }
      m_Panel.Children.Clear();
      m_Panel.Children.Add(new TextBlock { Text = m_strTitle, FontSize = 24 });
      foreach (LinkGroup group in LinkGroups)
      {
        m_Panel.Children.Add(new TextBlock { Text = group.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 12, 0, 4) });
        foreach (LinkItem link in group.Links)
        {
          m_Panel.Children.Add(NewLink(link.Text, () => link.ClickAction?.Invoke(link)));
        }
      }
      m_Panel.Children.Add(new TextBlock { Margin = new Thickness(0, 12, 0, 0) });
      foreach (RssFeed feed in RssFeeds)
      {
        m_Panel.Children.Add(NewLink(feed.Title, () => OpenRssLink?.Invoke(this, new OpenRssLinkEventArgs(feed.FeedUri))));
      }
    }

    static TextBlock NewLink(String strText, Action click)
    {
      Hyperlink hyperlink = new Hyperlink(new Run(strText));
      hyperlink.Click += (sender, e) => click();
      return new TextBlock(hyperlink);
    }
  }

  public class LinkGroup
  {
    String m_strTitle;

    /// <summary>
    /// Raised when the title or the links change, so that the page is laid out again.
    /// </summary>
    internal event Action Changed;

    public LinkGroup()
    {
      Links.CollectionChanged += (sender, e) => Changed?.Invoke();
    }

    public String Title
    {
      get { return m_strTitle; }
      set { m_strTitle = value; Changed?.Invoke(); }
    }

    public ObservableCollection<LinkItem> Links { get; } = new ObservableCollection<LinkItem>();
  }

  public class LinkItem
  {
    public String Text { get; set; }
    public object Tag { get; set; }
    public Action<LinkItem> ClickAction { get; set; }
  }

  public class RssFeed
  {
    public String Title { get; set; }
    public Uri FeedUri { get; set; }
  }

  public class OpenRssLinkEventArgs : EventArgs
  {
    public OpenRssLinkEventArgs(Uri linkUri)
    {
      LinkUri = linkUri;
    }

    public Uri LinkUri { get; }
  }
}
