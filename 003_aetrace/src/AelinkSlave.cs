/*
 * Maps one row of the "address" table for LINQ to SQL, with a byte primary key and a nullable
 * name.
 */
using System.Data.Linq.Mapping;

namespace aetrace
{
	[Table(Name = "address")]
	public class AelinkSlave
	{
		public AelinkSlave() { }
		public AelinkSlave(int adr, string name)
		{
			this.Address = (byte)adr;
			this.Name = name;
		}

		[Column(IsPrimaryKey = true, Name = "address")]
		public byte Address { get; set; }

		[Column(CanBeNull = true, Name = "name")]
		public string Name { get; set; }

		public string AddressText
		{
			get {
				// Two uppercase hex digits; for example, address 10 gives "0A".
				return $"{Address:X02}";
			}
		}
	}
}
