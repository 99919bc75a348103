using System;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AspenTech.Visualisation.Controls.StartPage;
using System.Linq;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Text;

namespace HYSYSStartPageCtrl
{
  [ComVisible(true)]
  [Guid("88D5B93D-3CFC-4a20-9DEC-B43EACBC4B72")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IHYSYSStartPage
  {
    string StartPageTitle { set; }
    string RSSFeeds { set; }
    string RecentCases { set; }
    string GetStartedGroup { set; }
    double RSSFeedReloadRate { set; }
    void AddListener(IStartPageEvents evt);
    void RemoveListener(IStartPageEvents evt);

    string ActiveDocFullPathName { set; }
  }

  [ComVisible(true)]
  [Guid("3CA0BFEE-4BD3-493f-B8D4-5C6A29C745C6")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IStartPageEvents
  {
    void OpenCaseFile(int iIndex);
    void InvokeGetStartedLink(int iIndex);
    void UpdateActiveDocFullPathName();
  }

  [ClassInterface(ClassInterfaceType.None)]
  [Guid("D66342EF-1F14-42ed-A75B-54A08E3301BA")]
  [ComVisible(true)]
  [ProgId("HYSYSStartPageCtrl")]
  public class HYSYSStartPage : System.Windows.Forms.UserControl, IHYSYSStartPage
  {
    System.ComponentModel.IContainer components;
    AspenTech.Visualisation.Controls.StartPage.StartPage m_StartPageCtrl;
    System.Windows.Forms.Integration.ElementHost m_StartPageCtrlHost;
    public IStartPageEvents m_Listner;
    String m_strActiveDocFullPathName;
    String m_strAceExeLoc;
    
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // HYSYSStartPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "HYSYSStartPage";
      this.Size = new System.Drawing.Size(794, 540);
      this.ResumeLayout(false);
    }

    //NOTE: This is COM Register function. It is called when the control is registered.
    // The actual function name in this code piece can be any user defined name. The only 
    // constraint is to have the "ComRegisterFunction" attribute on it. Function must be 
    // static and should accept the full COM class registration name.
    [System.Runtime.InteropServices.ComRegisterFunctionAttribute]
    public static void RegisterClass(string key)
    {
      // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
      StringBuilder sb = new StringBuilder(key);
      sb.Replace(@"HKEY_CLASSES_ROOT\", "");

      // Open the CLSID\{guid} key for write access
      RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

      // And create the 'Control' key - this allows it to show up in the ActiveX control container
      RegistryKey ctrl = k.CreateSubKey("Control");
      ctrl.Close();

      // Finally close the main key
      //
      k.Close();
    }

    //NOTE: This is COM Unregister function. It is called when the control is unregistered.
    // The actual function name in this code piece can be any user defined name. The only 
    // constraint is to have the "ComUnregisterFunction" attribute on it. Function must be 
    // static and should accept the full COM class registration name.
    [System.Runtime.InteropServices.ComUnregisterFunctionAttribute]
    public static void UnregisterClass(string key)
    {
      // Again, strip off HKEY_CLASSES_ROOT
      StringBuilder sb = new StringBuilder(key);
      sb.Replace(@"HKEY_CLASSES_ROOT\", "");

      // Open HKCR\CLSID\{guid} for write access
      RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);

      // Delete the 'Control' key, but don't throw an exception if it does not exist
      k.DeleteSubKey("Control", false);

      // Finally close the main key
      k.Close();
    }

    public string StartPageTitle
    {
      set
      {
        SetStartPageTitle(value);
      }
    }

    public string RSSFeeds
    {
      set
      {
        SetRSSFeeds(value);
      }
    }

    public string RecentCases
    {
      set
      {
        SetLinkGroupRecentCases(value);
      }
    }

    public string GetStartedGroup
    {
      set
      {
        SetLinkGroupGetStarted(value);
      }
    }

    public double RSSFeedReloadRate
    {
      set
      {
        SetRSSFeedReloadRate(value);
      }
    }

    public string ActiveDocFullPathName
    {
      set
      {
        SetActiveDocFullPathName(value);
      }
    }

    public void AddListener(IStartPageEvents evt)
    {
      // Only one listener is held, and a second call replaces the first.
      m_Listner = evt;
    }
    public void RemoveListener(IStartPageEvents evt)
    {
      // This clears whichever listener is held, whatever is passed in.
      m_Listner = null;
    }

    public HYSYSStartPage()
    {
      InitializeComponent();
      
      m_StartPageCtrlHost = new System.Windows.Forms.Integration.ElementHost();
      m_StartPageCtrlHost.Dock = System.Windows.Forms.DockStyle.Fill;
      Controls.Add(m_StartPageCtrlHost);

      // The setters find the groups by position: index 0 is Recent Cases and index 1 is Getting
      // Started. Keep this order.
      m_StartPageCtrl = new AspenTech.Visualisation.Controls.StartPage.StartPage
      {
        LinkGroups = { new LinkGroup { Title = "Recent Cases" }, new LinkGroup { Title = "Getting Started" } },
      };

      m_StartPageCtrl.OpenRssLink += OpenRssLink;

      m_StartPageCtrl.InitializeComponent();

      m_StartPageCtrlHost.Child = m_StartPageCtrl;
    }

    /// <summary>
    /// InnerText has already undone one level of escaping, and this undoes a further level left in
    /// the text. For example, "a=1&amp;amp;b=2" becomes "a=1&amp;b=2".
    /// </summary>
    public void MapFromValidXMLName(String strIn, out String strOut)
    {
      string[] aMatches = { "&lt;", "&gt;", "&apos;", "&quot;", "&amp;" };
      string[] aReplace = { "<", ">", "'", "\"", "&" };

      StringBuilder sb = new StringBuilder(strIn);
      for (int i = 0; i < aMatches.Length; i++) sb.Replace(aMatches[i], aReplace[i]);
      strOut = sb.ToString();
    }

    public void SetStartPageTitle(String strTitle)
    {
      if (strTitle.Length > 0)
      {
        m_StartPageCtrl.Title = strTitle;
      }
    }

    public void SetRSSFeedReloadRate(double iRate)
    {

      // Zero, negative values and NaN all take the default branch.
      if (iRate > 0)
      {
        m_StartPageCtrl.FeedUpdateFrequency = iRate;
      }
      else
      {
        // default to one hour
        m_StartPageCtrl.FeedUpdateFrequency = 3600 * 1000;
      }
    }

    public void SetRSSFeeds(String strRSSFeeds)
    {
      // An empty string leaves the current feeds unchanged. Null input is not accepted, because
      // .Length is read.
      if (strRSSFeeds.Length <= 0)
      {
        return;
      }

      // Only XmlException is caught here. Each RSSFeed needs both Title and FeedUri children.
      try
      {
        // The list is cleared before parsing, so malformed XML leaves no feeds rather than the old
        // ones.
        m_StartPageCtrl.RssFeeds.Clear();
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strRSSFeeds);

        // get a list of all the RSSFeed elements
        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("RSSFeed");
        foreach (XmlNode node in nodeList)
        {
          string strTitle = node["Title"].InnerText;
          string strFeedUri;

          MapFromValidXMLName(node["FeedUri"].InnerText, out strFeedUri);
          if (strTitle.Length > 0 && strFeedUri.Length > 0)
          {
            AddRSSFeed(strTitle, strFeedUri);
          }
        }
      }
      catch (XmlException)
      {
      }
    }

    void AddRSSFeed(String strTitle, String strFeedUri)
    {
      var feed = new RssFeed();
      Uri feedUri;
      // A feed whose text is not an absolute URI is skipped.
      if (feed != null && Uri.TryCreate(strFeedUri, UriKind.Absolute, out feedUri))
      {
        feed.Title = strTitle;
        feed.FeedUri = feedUri;
        m_StartPageCtrl.RssFeeds.Add(feed);
      }
    }

    public void SetLinkGroupRecentCases(String strLinkGroup)
    {
      // Validate input
      if (strLinkGroup.Length <= 0 ||
          m_StartPageCtrl.LinkGroups.Count < 1)
      {
        return;
      }

      try
      {
        // Validate existence of editable link group
        LinkGroup linkGroupRecentCases = m_StartPageCtrl.LinkGroups.ElementAt(0);
        if (linkGroupRecentCases == null)
        {
          return;
        }

        // Parse input
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strLinkGroup);

        // Validate that title of LinkGroup is not null.
        XmlNode titleNode = xmlDoc.SelectSingleNode("RecentCases/Title");
        String strTitle = titleNode.InnerText;
        if (strTitle.Length <= 0)
        {
          return;
        }

        // This can only mean that we have a viable link group.
        linkGroupRecentCases.Title = strTitle;
        // Links are only cleared once a non-empty title is found, so a bad payload keeps the
        // previous list.
        linkGroupRecentCases.Links.Clear();

        // Populate the link list. We need to make sure to skip line items in the link list
        // that do not have a payload attached to it.
        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("LinkItem");
        foreach (XmlNode node in nodeList)
        {
          if (node["FullPath"].InnerText.Length > 0)
          {
            String fullPath;
            MapFromValidXMLName(node["FullPath"].InnerText, out fullPath);
            // Only the file name is shown. The tag carries the integer index that is passed back
            // to the host's OpenCaseFile.
            String strText = Path.GetFileName(fullPath);
            String strTag = node["Tag"].InnerText;
            var linkItem = new LinkItem
            {
              Text = strText,
              Tag = strTag,
              ClickAction = (link) => OpenHYSYSCaseFile(link.Tag as String)
            };
            if (linkItem != null)
            {
              linkGroupRecentCases.Links.Add(linkItem);
            }
          }
        }
      }
      catch (XmlException)
      {
      }
    }

    public void SetLinkGroupGetStarted(String strLinkGroup)
    {
      // Validate input
      if (strLinkGroup.Length <= 0 ||
          m_StartPageCtrl.LinkGroups.Count < 2)
      {
        return;
      }

      try
      {
        // Validate existence of editable link group
        LinkGroup linkGroupGetStarted = m_StartPageCtrl.LinkGroups.ElementAt(1);
        if (linkGroupGetStarted == null)
        {
          return;
        }

        // Parse input
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strLinkGroup);

        // Validate that title of LinkGroup is not null.
        XmlNode titleNode = xmlDoc.SelectSingleNode("GetStarted/Title");
        String strTitle = titleNode.InnerText;
        if (strTitle.Length <= 0)
        {
          return;
        }
        // The title is applied before ACEEXELOC is checked. An empty ACEEXELOC keeps the new title
        // but also keeps the old links and the old exe path.
        linkGroupGetStarted.Title = strTitle;

        // Read the ACE exe path.
        XmlNode aceExeLocNode = xmlDoc.SelectSingleNode("GetStarted/ACEEXELOC");
        String strAceExeLoc = aceExeLocNode.InnerText;
        if (strAceExeLoc.Length <= 0)
        {
          return;
        }
        m_strAceExeLoc = strAceExeLoc;

        // This can only mean that we have a viable link group.
        linkGroupGetStarted.Links.Clear();

        // Populate the link list. We need to make sure to skip line items in the link list
        // that do not have a payload attached to it.
        XmlNodeList nodeList = xmlDoc.GetElementsByTagName("LinkItem");
        foreach (XmlNode node in nodeList)
        {
          String strText = node["Text"].InnerText;
          if (strText.Length > 0)
          {
            LinkItem linkItem = new LinkItem
            {
              Text = strText,
            };

            String strTag;
            MapFromValidXMLName(node["Tag"].InnerText, out strTag);
            // A link with an empty tag, with a ClickAction other than CallBack or OpenHyperLink, or
            // with an OpenHyperLink tag that is not an absolute URI, is still added but does nothing
            // when clicked.
            Uri linkUri;
            if (linkItem != null && strTag.Length > 0)
            {
              String strClickAction = node["ClickAction"].InnerText;
              if (strClickAction == "CallBack")
              {
                // The tag must parse as an integer, or GetStartedCallBack ignores the click.
                linkItem.Tag = strTag;
                linkItem.ClickAction = (link) => GetStartedCallBack(link.Tag as String);
              }
              else if (strClickAction == "OpenHyperLink" && Uri.TryCreate(strTag, UriKind.Absolute, out linkUri))
              {
                linkItem.Tag = linkUri;
                linkItem.ClickAction = (link) => OpenHyperLink(link.Tag as Uri);
              }
            }
            if (linkItem != null)
            {
              linkGroupGetStarted.Links.Add(linkItem);
            }
          }
        }

        // These three links are appended after the XML items. Because Links was cleared above,
        // repeated calls do not duplicate them.
        linkGroupGetStarted.Links.Add(new LinkItem()
        {
          Text = "Start ACE",
          ClickAction = (link) => StartACE()
        });

        linkGroupGetStarted.Links.Add(new LinkItem()
        {
          Text = "Search",
          ClickAction = (link) => SearchACE()
        });

        linkGroupGetStarted.Links.Add(new LinkItem()
        {
          Text = "Publish",
          ClickAction = (link) => PublishACE()
        });
      }
      catch (XmlException)
      {
      }
    }

    public void SetActiveDocFullPathName(String strFileFullPathName)
    {
      m_strActiveDocFullPathName = strFileFullPathName;
    }

    public String GetHysysActiveDocPathName()
    {
      // The field is cleared first so that a null return means no listener answered. The listener
      // is expected to call back into ActiveDocFullPathName before UpdateActiveDocFullPathName
      // returns; only that synchronous write is seen.
      m_strActiveDocFullPathName = null;
      if (m_Listner != null)
      {
        m_Listner.UpdateActiveDocFullPathName();
      }

      return m_strActiveDocFullPathName;
    }

    private String GetAcePath()
    {
      return m_strAceExeLoc;
    }

    private void StartACE()
    {
      var acePath = GetAcePath();
      // The exe path is set only by SetLinkGroupGetStarted, and until then these links do nothing.
      if (string.IsNullOrEmpty(acePath)) {
        return;
      }
      try
      {
        Process.Start(acePath);
      }
      catch (Exception)
      {
        // Launch failures are reported to the user here, while hyperlink failures in OpenHyperLink
        // are silent.
        System.Windows.MessageBox.Show("Failed to start " + acePath, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
      }
    }

    private void SearchACE()
    {
      var acePath = GetAcePath();
      if (string.IsNullOrEmpty(acePath)) {
        return;
      }
      try
      {
        // Launch ACE with ID to launch ACE Search
        Process.Start(acePath, "/search");
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show("Failed to search " + acePath, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
      }
    }

    private void PublishACE()
    {
      var acePath = GetAcePath();
      if (string.IsNullOrEmpty(acePath)) {
        return;
      }
      try
      {
        // Get corresponding case name
        String strCasePathName = (GetHysysActiveDocPathName() ?? "").Replace("\"", "");

        // Launch ACE to publish the case
        Process.Start(acePath, "/publish " + "\"" + strCasePathName + "\"");
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show("Failed to publish " + acePath, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
      }
    }    

    private void OpenRssLink(object sender, OpenRssLinkEventArgs e)
    {
      // Feed items are web content; only hand web addresses to the shell.
      Uri link = e.LinkUri;
      if (link == null || !link.IsAbsoluteUri)
      {
        return;
      }
      if (link.Scheme != Uri.UriSchemeHttp && link.Scheme != Uri.UriSchemeHttps)
      {
        return;
      }
      OpenHyperLink(link);
    }

    private void OpenHyperLink(Uri link)
    {
      try
      {
        // Process.Start hands the address to the shell, which opens it with the registered
        // handler.
        Process.Start(link.ToString());
      }
      catch (Exception)
      {
      }
    }

    private void GetStartedCallBack(String strItemID)
    {
      // Send the message back to the listener - need to convert to integer first
      int iItemID;
      // A non-numeric tag, or having no listener, drops the click silently.
      bool bResult = Int32.TryParse(strItemID, out iItemID);
      if (bResult && m_Listner != null)
      {
        m_Listner.InvokeGetStartedLink(iItemID);
      }
    }

    private void OpenHYSYSCaseFile(String strCaseId)
    {
      // Send the message back to the listener - need to convert to integer first
      int iCaseId;
      // The index is the Tag that was set from the RecentCases XML, not a position in the
      // displayed list.
      bool bResult = Int32.TryParse(strCaseId, out iCaseId);
      if (bResult && m_Listner != null)
      {
        m_Listner.OpenCaseFile(iCaseId);
      }
    }
  }
}
