/*
 * Plain data record for a holiday span, holding a start date as separate day, month and year
 * numbers plus a day count.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class HolidaysHead
	{
		/// <summary>
		/// Stays -1 unless the five-argument constructor sets it.
		/// </summary>
		public int PrimaryID = -1;
		public int Day;
		public int Month;
		public int Year;
		public int NumberOfDays;

		public HolidaysHead()
		{}

		public HolidaysHead(int day, int month, int year, int numberOfDays)
		{
			Day = day;
			Month = month;
			Year = year;
			NumberOfDays = numberOfDays;
		}

		public HolidaysHead(int day, int month, int year, int numberOfDays, int primaryID)
		{
			Day = day;
			Month = month;
			Year = year;
			NumberOfDays = numberOfDays;
			PrimaryID = primaryID;
		}
	}
}
