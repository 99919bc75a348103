// Does the host's part for HYSYSStartPage: a Form with the control docked to fill it, every
// setter of IHYSYSStartPage given a value, and a listener that answers the control's callbacks.
using System;
using System.Windows.Forms;
using HYSYSStartPageCtrl;

namespace StartPageExample
{
  class ExampleHost : Form, IStartPageEvents
  {
    static readonly String[] s_aCases = { @"C:\Cases\Column.case", @"C:\Cases\Reactor.case" };
    HYSYSStartPage m_StartPage = new HYSYSStartPage { Dock = DockStyle.Fill };
    String m_strActiveCase;

    ExampleHost()
    {
      Text = "Start page example";
      Size = new System.Drawing.Size(800, 600);
      Controls.Add(m_StartPage);

      m_StartPage.StartPageTitle = "Welcome";
      // InnerText undoes one level of escaping and the control the other, so "&amp;amp;" is "&".
      m_StartPage.RSSFeeds =
        "<RSSFeeds>" +
        "<RSSFeed><Title>News</Title><FeedUri>https://example.com/news.rss</FeedUri></RSSFeed>" +
        "<RSSFeed><Title>Releases</Title><FeedUri>https://example.org/feed?type=rss&amp;amp;lang=en</FeedUri></RSSFeed>" +
        "</RSSFeeds>";
      // Milliseconds: half an hour.
      m_StartPage.RSSFeedReloadRate = 30 * 60 * 1000;
      // Each Tag is the index that comes back through OpenCaseFile.
      m_StartPage.RecentCases =
        "<RecentCases><Title>Recent Cases</Title>" +
        "<LinkItem><FullPath>" + s_aCases[0] + "</FullPath><Tag>0</Tag></LinkItem>" +
        "<LinkItem><FullPath>" + s_aCases[1] + "</FullPath><Tag>1</Tag></LinkItem>" +
        "</RecentCases>";
      m_StartPage.GetStartedGroup =
        "<GetStarted><Title>Getting Started</Title>" +
        @"<ACEEXELOC>C:\Program Files\ACE\ACE.exe</ACEEXELOC>" +
        "<LinkItem><Text>New Case</Text><Tag>7</Tag><ClickAction>CallBack</ClickAction></LinkItem>" +
        "<LinkItem><Text>Help Online</Text><Tag>https://example.com/help</Tag><ClickAction>OpenHyperLink</ClickAction></LinkItem>" +
        "</GetStarted>";
      m_StartPage.AddListener(this);
    }

    public void OpenCaseFile(int iIndex)
    {
      Console.WriteLine("OpenCaseFile " + iIndex);
      m_strActiveCase = s_aCases[iIndex];
    }

    public void InvokeGetStartedLink(int iIndex)
    {
      Console.WriteLine("InvokeGetStartedLink " + iIndex);
    }

    public void UpdateActiveDocFullPathName()
    {
      m_StartPage.ActiveDocFullPathName = m_strActiveCase;
    }

    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.Run(new ExampleHost());
    }
  }
}
