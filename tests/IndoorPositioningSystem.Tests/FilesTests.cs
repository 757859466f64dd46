using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using IndoorPositioningSystem.ViewModels;
using Xunit;

namespace IndoorPositioningSystem.Tests
{
    public class FilesTests : TestSetup
    {
        private static FilesViewModel Files(params string[] names)
        {
            // The entries keep the order in which the names are given.
            return new FilesViewModel(new RecentFileSettings { RecentFiles = names.Select(name => new RecentFile(name)).ToList() });
        }

        [Fact]
        public void AFileThatHoldsNoSiteIsRefused()
        {
            string fileName = Path.GetTempFileName();
            // The file is valid XML but holds no site, so loading it has to throw rather than give
            // an empty site.
            File.WriteAllText(fileName, "<Beacon />");

            Assert.ThrowsAny<System.InvalidOperationException>(() => Site.LoadConfigurationFile(fileName));
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        public void AChangedSiteIsReplacedOnlyAfterAYes(bool changed, bool answer, bool loaded)
        {
            // Sending a site makes it current and records it as saved, so it starts out
            // unmodified.
            Messenger.Default.Send(new Site(VariantType.Generic) { AltitudeMetres = 7 });
            if (changed)
                Main.Site.SystemConfiguration.Beacons.Add(new Beacon());
            bool asked = false;
            // The trailing true keeps the lambda's captured target alive. Without it the messenger
            // could hold the handler only weakly.
            Messenger.Default.Register<YesNoQueryMessageParam>(this, query => { asked = true; query.OnAnswer(answer); }, true);
            string fileLoaded = null;

            // A changed site asks first. An unchanged one loads without any question.
            Messenger.Default.Send(new CheckSiteNotModifiedMessageParam("site.xml", file => fileLoaded = file));

            Assert.Equal(changed, asked);
            Assert.Equal(loaded ? "site.xml" : null, fileLoaded);
        }

        [Fact]
        public void PinnedFilesStayInABlockAtTheTop()
        {
            FilesViewModel files = Files("a", "b", "c");
            RecentFile a = files.RecentFiles[0], b = files.RecentFiles[1], c = files.RecentFiles[2];
            IEnumerable<string> Order() => files.RecentFiles.Select(f => f.FileName);

            files.PinOrUnPinFile.Execute(c);
            // The newest pin goes to the top: pinning c and then b gives b, c, a.
            files.PinOrUnPinFile.Execute(b);
            Assert.Equal(new[] { "b", "c", "a" }, Order());

            // Unpinning b puts it just below the pinned block, above a.
            files.PinOrUnPinFile.Execute(b);
            Assert.Equal(new[] { "c", "b", "a" }, Order());

            files.RemoveFromList.Execute(a);
            Assert.Equal(new[] { "c", "b" }, Order());

            // Only the pinned files remain. With no unpinned file left, the command is disabled.
            files.ClearUnpinnedFiles.Execute(null);
            Assert.Equal(new[] { "c" }, Order());
            Assert.False(files.ClearUnpinnedFiles.CanExecute(null));
        }

        [Fact]
        public void RecentFilesAndPinsLastAcrossRuns()
        {
            SimpleIoc.Default.Register<IRecentFiles>(() => new RecentFileSettings { RecentFiles = new List<RecentFile> { new RecentFile("a"), new RecentFile("b") } });
            SimpleIoc.Default.Register<FilesViewModel>();
            FilesViewModel files = SimpleIoc.Default.GetInstance<FilesViewModel>();
            files.PinOrUnPinFile.Execute(files.RecentFiles[1]);

            // The window still holds the list when the program closes.
            ViewModelLocator.Cleanup();
            // Reload drops the values held in memory, so the assertion reads what was actually
            // saved.
            Properties.Settings.Default.Reload();

            Assert.Equal(new[] { ("b", true), ("a", false) },
                new RecentFileSettings().RecentFiles.Select(f => (f.FileName, f.IsPinned)));
            // Keeps files reachable until after Cleanup, so it cannot be collected before the list
            // is written.
            GC.KeepAlive(files);
        }
    }
}
