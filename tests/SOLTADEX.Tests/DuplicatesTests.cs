using SOLTADEX.Communication.Platform.Platform;
using SOLTADEX.Passive.WhiteBoard;
using Xunit;

namespace SOLTADEX.Tests
{
	// Where two copies of a class differed, the built copy is the one these jobs rest on.
	public class DuplicatesTests
	{
		// Courseware pages are loaded as images only when IsImage says so; the copy left out
		// compared against hidden-string tokens and so accepted no file at all.
		[Fact]
		public void CoursewareImagesAreRecognisedByExtension()
		{
			Assert.True(CoursewareFileHelper.IsImage("page1.png"));
			Assert.True(CoursewareFileHelper.IsImage("Scan.JPG"));
			Assert.True(CoursewareFileHelper.IsImage("a.bmp"));
			Assert.True(CoursewareFileHelper.IsImage("b.gif"));
			Assert.False(CoursewareFileHelper.IsImage("slides.pdf"));
			Assert.False(CoursewareFileHelper.IsImage("png"));
		}

		// The copy left out never created its map and failed on the first token.
		[Fact]
		public void FirstServerToPresentATokenOwnsItUntilRemoved()
		{
			var assigner = new ServerTokenAssigner();
			Assert.Equal("s1", assigner.GetServerIDByToken("s1", "t"));
			Assert.Equal("s1", assigner.GetServerIDByToken("s2", "t"));
			Assert.Single(assigner.GetAllServerTokens());
			assigner.RemoveToken("t");
			Assert.Equal("s2", assigner.GetServerIDByToken("s2", "t"));
		}
	}
}
