/*
 * Holds one person's id, first name, surname, position and an integer Level.
 */
namespace Bravatec.Xamarin.Forms
{
	public class Ascendant
	{
		public int Multiuserid { get; set; }
		public string Firstname { get; set; }
		public string Surname { get; set; }
		public string Position { get; set; }
		public int Level { get; set; }
	}
}
