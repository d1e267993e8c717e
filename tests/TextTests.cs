using mp_torrent.BackEnd;
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mp_torrent.Tests
{
    public class TextTests
    {
        [Theory]
        [InlineData(45, true, "45s")]
        [InlineData(125, true, "2m 5s")]
        [InlineData(3725, true, "1h 2m 5s")]
        [InlineData(90061, true, "1d 1h 1m 1s")]
        [InlineData(90061, false, "25h 1m 1s")]
        public void EtaIsWrittenInTheLargestUnitsThatFit(int seconds, bool inDays, string text)
        {
            Assert.Equal(text, TimespanConverter.GetTime(seconds, inDays));
        }

        [Theory]
        [InlineData(512, "512 B")]
        [InlineData(1536, "1.50 KB")]
        [InlineData(1073741824, "1.00 GB")]
        public void SizesAreWrittenIn1024Steps(long bytes, string text)
        {
            Assert.Equal(text, FileSizeConverter.GetSize(bytes));
        }

        private static Torrent MakeTorrent(long downloaded, long uploaded, float partDone)
        {
            return new Torrent(0, "ABC", "name", TorrentStatus.Downloading, "/data/", 0, 0, 0, 0, 0, 0, 0,
                downloaded, uploaded, 4000, partDone, 0, null, new DateTime());
        }

        [Fact]
        public void TorrentGivesItsPartDoneAsAFractionAndItsRatio()
        {
            Torrent torrent = MakeTorrent(2000, 3000, 0.5f);
            Assert.Equal("ABC", torrent.GetUniqueID());
            Assert.Equal(0.5f, torrent.GetDownloadedPercentage());
            Assert.Equal(1.5, torrent.GetRatio());
            Assert.Equal(0, MakeTorrent(0, 3000, 0f).GetRatio());
        }

        [Fact]
        public void FileProgressIsThePartDownloaded()
        {
            Assert.Equal("25.00%", new TorrentFile("0", "a", "a", "/data/a", 4000, 1000, Priority.Normal).GetProgressText());
            Assert.Equal("100.00%", new TorrentFile("1", "b", "b", "/data/b", 0, 0, Priority.Normal).GetProgressText());
        }
    }
}
