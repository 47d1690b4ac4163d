/*
 * Covers reading client photos from a folder, taking the time from the database, and two pure
 * formatting helpers. The photo test builds a JPEG in its own temporary folder and removes the
 * folder in finally. The time test accepts database time within five seconds of the local clock on
 * either side. It switches DateTimeExtensions to the database service only inside try, so the
 * local service is restored even when an assertion fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Xunit;

namespace Belvinix.Tests.Misc
{
    [Collection("Misc")]
    public class PhotoAndTimeTests
    {
        public PhotoAndTimeTests()
        {
            MiscDb.Init();
        }

        [Fact]
        public void PhotoOfAClientIsReadFromTheFolder()
        {
            // A GUID in the folder name keeps parallel or repeated runs apart.
            var folder = Path.Combine(Path.GetTempPath(), "belvinix-photos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // a photo as a camera writes it: JFIF with a density of 96 dpi (libgdiplus itself writes none)
                var jpeg = new MemoryStream();
                using (var bmp = new Bitmap(30, 40))
                    bmp.Save(jpeg, ImageFormat.Jpeg);
                var bytes = jpeg.ToArray();
                // Only header bytes change; the picture stays 30 by 40 pixels.
                Array.Copy(new byte[] { 1, 0, 96, 0, 96 }, 0, bytes, 13, 5);
                File.WriteAllBytes(Path.Combine(folder, "42.jpg"), bytes);

                // The file is named after the id, so GetPhoto(42) finds 42.jpg.
                var service = new GetPhotoService(folder, folder);
                using (var photo = service.GetPhoto(42))
                    Assert.Equal(new Size(30, 40), photo.Size);
                // No file exists for 43, and the service returns null instead of throwing.
                Assert.Null(service.GetPhoto(43));
                // the file is not held open by the returned copy
                File.Delete(Path.Combine(folder, "42.jpg"));
            }
            finally
            {
                // A recursive delete also removes the photo if the test failed before deleting it.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ServerTimeComesFromTheDatabase()
        {
            // Five seconds of slack on each side covers the gap between the database clock and
            // this machine.
            var before = DateTime.Now.AddSeconds(-5);
            var server = DbTimeService.GetOnlineTime();
            Assert.InRange(server, before, DateTime.Now.AddSeconds(5));
            Assert.InRange(new DbTimeService().GetTime(), before, DateTime.Now.AddSeconds(5));

            string message;
            // CheckTime must pass and leave message empty rather than null.
            Assert.True(TimeHelper.CheckTime(false, out message));
            Assert.Equal(string.Empty, message);

            DateTimeExtensions.SetDbTimeService();
            try
            {
                Assert.InRange(DateTimeExtensions.Now, before, DateTime.Now.AddSeconds(5));
            }
            finally
            {
                DateTimeExtensions.SetLocalTimeService();
            }
        }

        [Theory]
        [InlineData(0, "0 мин.")]
        [InlineData(59, "59 мин.")]
        [InlineData(60, "1 ч.")]
        [InlineData(1501, "1 дн. 1 ч. 1 мин.")]
        public void DurationsAreShownInDaysHoursAndMinutes(int minutes, string text)
        {
            // Worked example: 1501 minutes is 1440 + 60 + 1, so one day, one hour and one minute.
            // Parts that are zero are left out, so 60 gives only hours, while 0 still shows
            // minutes.
            Assert.Equal(text, ReportsHelper.GetUserFriendlyDurationValue(minutes));
        }

        [Theory]
        [InlineData("2024-05-15", DayOfWeek.Monday, "2024-05-13", "2024-05-20")]
        [InlineData("2024-05-13", DayOfWeek.Monday, "2024-05-06", "2024-05-20")]
        public void PreviousAndNextWeekdayNeverGiveTheSameDay(string date, DayOfWeek day, string previous, string next)
        {
            // 2024-05-15 is a Wednesday, so Previous(Monday) is the 13th and Next(Monday) the
            // 20th. From Monday the 13th itself the results are the 6th and the 20th, never the
            // day passed in.
            var d = DateTime.Parse(date);
            Assert.Equal(DateTime.Parse(previous), d.Previous(day));
            Assert.Equal(DateTime.Parse(next), d.Next(day));
        }
    }
}
