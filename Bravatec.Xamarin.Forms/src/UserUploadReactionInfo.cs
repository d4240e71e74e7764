namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Who liked or disliked a social learning post (Get_UserUploadsLikes)
	/// </summary>
	public class UserUploadReactionInfo
	{
		public string GUID { get; set; }
		public int MultiUserId { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		/// <summary>
		/// A plain int, so it reads 0 if the response leaves it out.
		/// </summary>
		public int Author_Profile_Pic_Id { get; set; }
	}
}
