using System;
using Xunit;
using static callaTor.Tests.ItemsTests;

namespace callaTor.Tests
{
    public class LocalSettingsTests
    {
        [Fact]
        public void SipAccessData_EmptyDomainIsTheDefault_EveryAttributeIsNeeded_AndSaveLoadRoundTrips()
        {
            LocalSettings.SipAccessData data = new LocalSettings.SipAccessData();
            data.Load(Node("<sipAccessData Domain=\"\" User=\"1001\" Pass=\"secret\" RememberMe=\"False\"/>"));
            Assert.NotEqual("", data.Domain);
            Assert.Equal("1001@" + data.Domain, data.BuildUri());

            Assert.ThrowsAny<Exception>(() => data.Load(Node("<sipAccessData Domain=\"\" User=\"1001\" Pass=\"secret\"/>")));

            data = new LocalSettings.SipAccessData { Domain = "sip.example", User = "1001", Pass = "secret", RememberMe = true };
            var node = Node("<sipAccessData Domain=\"\" User=\"\" Pass=\"\" RememberMe=\"False\"/>");
            data.Save(node);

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

            var node = Node("<wndState Top=\"0\" Left=\"0\" Height=\"0\" Width=\"0\" Maximized=\"False\"/>");
            state.Save(node);
            Assert.Equal("10", node.GetAttribute("Top"));
            Assert.Equal("300", node.GetAttribute("Height"));

            state.Width = 200;
            Assert.True(state.IsActual());
        }
    }
}
