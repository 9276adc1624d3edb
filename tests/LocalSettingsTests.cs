/*
 * Tests the SIP account and window-state settings, building the XML elements they load from and
 * save to with ItemsTests.Node.
 */
using System;
using Xunit;
using static callaTor.Tests.ItemsTests;

namespace callaTor.Tests
{
    public class LocalSettingsTests
    {
        [Fact]
        public void SipAccessData_EmptyDomainIsTheDefault_EveryAttributeIsNeeded_AndSaveWritesWhatLoadReads()
        {
            LocalSettings.SipAccessData data = new LocalSettings.SipAccessData();
            // An empty Domain attribute is replaced by a new object's default domain. BuildUri
            // then joins user and domain with @.
            data.Load(Node("<sipAccessData Domain=\"\" User=\"1001\" Pass=\"secret\" RememberMe=\"False\"/>"));
            Assert.NotEqual("", data.Domain);
            Assert.Equal(new LocalSettings.SipAccessData().Domain, data.Domain);
            Assert.Equal("1001@" + data.Domain, data.BuildUri());
            Assert.Equal("secret", data.Pass);

            // Without RememberMe, Load throws.
            Assert.ThrowsAny<Exception>(() => data.Load(Node("<sipAccessData Domain=\"\" User=\"1001\" Pass=\"secret\"/>")));

            data = new LocalSettings.SipAccessData { Domain = "sip.example", User = "1001", Pass = "secret", RememberMe = true };
            var node = Node("<sipAccessData/>");
            data.Save(node);
            // Save never writes the password as plain text, yet Load recovers it.
            Assert.DoesNotContain("secret", node.GetAttribute("Pass"));

            LocalSettings.SipAccessData loaded = new LocalSettings.SipAccessData();
            loaded.Load(node);
            Assert.Equal("sip.example", loaded.Domain);
            Assert.Equal("1001", loaded.User);
            Assert.Equal("secret", loaded.Pass);
            Assert.True(loaded.RememberMe);
        }

        [Fact]
        public void AppWndStateData_SavesWholeNumbers_AndIsNotActualWithoutASize()
        {
            LocalSettings.AppWndStateData state = new LocalSettings.AppWndStateData { Top = 10.7, Left = 20, Height = 300.9, Width = 0 };
            Assert.False(state.IsActual());

            var node = Node("<wndState/>");
            state.Save(node);
            // Fractions are cut off, not rounded: 10.7 saves as 10, 300.9 as 300.
            Assert.Equal("10", node.GetAttribute("Top"));
            Assert.Equal("300", node.GetAttribute("Height"));
            LocalSettings.AppWndStateData loaded = new LocalSettings.AppWndStateData();
            loaded.Load(node);
            Assert.Equal(10, loaded.Top);

            state.Width = 200;
            // With Width 200 and Height 300.9, the state counts as actual.
            Assert.True(state.IsActual());
        }
    }
}
