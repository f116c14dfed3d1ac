/*
 * Converts a photo, a video and a sound clip in batches of two and checks their mapped properties.
 * It also checks the shared tag and cell, the albums they join and the order of the links written
 * from each item. The one test reads the resulting store through the Conversion helpers Item,
 * Items and LinksFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Nokia.MPlatform.MDataStore;
using Nokia.MPlatform.MItems;
using Xunit;

namespace Nokia.LBDBConv.Tests
{
    public class MediaConversionTests
    {
        /// <summary>
        /// Property namespaces: MDE for common metadata, DS for store-specific fields and NP for
        /// the photo application's own fields.
        /// </summary>
        const string MDE = MDSConstants.M_MDE_NS, DS = MDSConstants.M_DATASTORE_NS, NP = MDSConstants.NP_NOKIAPHOTOS_NS;

        /// <summary>
        /// The photo's tag ' beach' has a leading space and is expected to merge with the video's
        /// 'beach'. Its View element makes it a favourite. The video's Duration has the OLE
        /// date-zero day of 1899-12-30 plus twelve seconds. The sound clip has no tags and no cell.
        /// </summary>
        const string Media =
            "<Object LBObjectGUID='a1' Name='Beach' ObjectMimeType='image/jpeg' File='beach.jpg' Pathname='Images'" +
            " ObjectTime='2006-05-14T10:30:00' ImportDate='2006-05-20T08:00:00' LastModifiedTime='2006-05-15T09:00:00'" +
            " Size='1234' Width='640' Height='480' NumberOfAccesses='3' Hash='abc' Timezone='2' Rotation='1'>" +
            "<Tag Keyword=' beach'/><Tag Keyword='summer'/>" +
            "<Place CellID='1234' CellName='Centre' Country='Finland' LAC='12' MCC='244' MNC='5'/>" +
            "<View ViewType='1'/></Object>" +
            "<Object LBObjectGUID='a2' Name='Clip' ObjectMimeType='video/3gpp' File='clip.3gp' ObjectTime='2006-06-01T12:00:00'" +
            " LastModifiedTime='2006-06-01T12:00:00' Width='176' Height='144' Duration='1899-12-30T00:00:12'>" +
            "<Tag Keyword='beach'/><Place CellID='1234' CellName='Centre' Country='Finland' LAC='12' MCC='244' MNC='5'/></Object>" +
            "<Object LBObjectGUID='a3' Name='Voice' ObjectMimeType='audio/amr' File='voice.amr' ObjectTime='2006-07-01T12:00:00'" +
            " LastModifiedTime='2006-07-01T12:00:00'/>";

        [Fact]
        public void ConvertsPhotosVideosAndSoundClipsWithTheirMetadata()
        {
            using (OldDatabase db = new OldDatabase(Media).File("beach.jpg", "jpeg").File("clip.3gp", "3gp").File("voice.amr", "amr"))
            {
                // Three objects in batches of two make two batches, of two and then one object.
                Conversion run = new Conversion(db.Folder).Run(2);

                Assert.Empty(run.Failed);
                // A finished run returns an object array whose first element is the elapsed time;
                // Failed reads the second element.
                Assert.IsType<TimeSpan>(((object[])run.Result)[0]);
                Assert.Equal(2, run.Added.Count);
                // Progress after the first batch reports two of the three objects.
                Assert.Contains("Converted 2 of 3", run.Progress);

                IMItem photo = run.Item("{a1}");
                Assert.Equal("Image", photo.SchemaType);
                Assert.Equal("Beach", photo.Properties["Title", MDE]);
                Assert.Equal("image/jpeg", photo.Properties["ItemType", MDE]);
                // Only the ending is checked because the folder part comes from the temporary
                // directory.
                Assert.EndsWith("beach.jpg", (string)photo.Properties["URI", MDE]);
                Assert.Equal(new DateTime(2006, 5, 14, 10, 30, 0), photo.Properties["CreationDate", MDE]);
                Assert.Equal(new DateTime(2006, 5, 20, 8, 0, 0), photo.Properties["ImportDate", DS]);
                Assert.Equal(1234, photo.Properties["Size", MDE]);
                Assert.Equal(640, photo.Properties["Width", MDE]);
                Assert.Equal(3, photo.Properties["AccessCount", MDE]);
                // Duration is absent because the photo has no Duration attribute, and the video
                // likewise lacks Size.
                Assert.False(photo.Properties.KeyExists("Duration", MDE));
                Assert.Equal("abc", photo.Properties["HashMD5", DS]);
                Assert.Equal("Images", photo.Properties["FolderPath", DS]);
                // True because the photo has a View element.
                Assert.Equal(true, photo.Properties["Favorite", NP]);
                Assert.Equal(2, photo.Properties["Timezone", NP]);
                Assert.Equal(1, photo.Properties["AntiClockwiseRotationSteps", NP]);

                IMItem video = run.Item("{a2}");
                Assert.Equal("Video", video.SchemaType);
                Assert.Equal(DateTime.FromOADate(0).AddSeconds(12), video.Properties["Duration", MDE]);
                // With no View the video is not a favourite, and with no Timezone attribute the
                // value is 0.
                Assert.Equal(false, video.Properties["Favorite", NP]);
                Assert.Equal(0, video.Properties["Timezone", NP]);
                Assert.False(video.Properties.KeyExists("Size", MDE));
                Assert.Equal("Audio", run.Item("{a3}").SchemaType);

                Dictionary<string, string> tags = run.Items("Tag").ToDictionary(t => (string)t.Properties["Title", MDE], t => t.GUID);
                // Three Tag elements give two tags once ' beach' is trimmed to match 'beach'.
                Assert.Equal(new[] { "beach", "summer" }, tags.Keys.OrderBy(k => k));
                // Both objects name cell 1234, so they share a single LocationContext.
                IMItem place = run.Items("LocationContext").Single();
                Assert.Equal(1234, place.Properties["CellID", MDE]);
                Assert.Equal("Finland", place.Properties["Country", MDE]);

                // The year album is found by its title "Lifeblog 2006".
                IMItem year = run.Items("Album").Single(a => (string)a.Properties["Title", MDE] == "Lifeblog 2006");
                Assert.Equal(EMAlbumType.EMFreeUserAlbum, run.Item(MDSConstants.NP_FAVOURITES_GUID).Properties["Type", MDE]);
                Assert.Equal(EMAlbumType.EMLastImagesAlbum, run.Item(MDSConstants.NP_LATEST_IMAGES_AND_VIDEOS_GUID).Properties["Type", MDE]);

                // Links are expected in element order, tags first and then the place, all with the
                // relation "related".
                Assert.Equal(new[] { "related:" + tags["beach"], "related:" + tags["summer"], "related:" + place.GUID },
                    run.LinksFrom("{a1}"));
                Assert.Equal(new[] { "related:" + tags["beach"], "related:" + place.GUID }, run.LinksFrom("{a2}"));
                // The sound clip has no tags and no cell, so nothing links from it.
                Assert.Empty(run.LinksFrom("{a3}"));
                // Only the photo, which had a View, is linked from the favourites album.
                Assert.Equal(new[] { "related:{a1}" }, run.LinksFrom(MDSConstants.NP_FAVOURITES_GUID));
                // The year album links the photo and the video, but not the sound clip.
                Assert.Equal(new[] { "related:{a1}", "related:{a2}" }, run.LinksFrom(year.GUID));
            }
        }
    }
}
