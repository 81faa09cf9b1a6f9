using System;

namespace Melvitia.Types
{
	/// <summary>
	/// "enum <see cref="RSLoggers"/> contains all <see cref="Melvitia.Types.RSLoggers"/> RS logger id types
	///  <para>This is correspond to the Melvitia.Types.RSLoggers enum</para>
	/// </summary>
	/// <see cref="Melvitia.Types.RSLoggers"/>
	public enum RSLoggers
	{
		/// <summary>
		/// Logger <see cref="Melvitia.Types.RSLoggers.R0110"/>
		/// with id: <see cref="Int32"/> 257
		/// </summary>
		R0110 = 1 << 0x8 | 1 << 0x0,   //monitoring probe v24, v232; own interface
		/// <summary>
		/// Members without an initializer take the previous value plus one, so inserting a member
		/// here renumbers every later R logger.
		/// </summary>
		R0110E,                          //monitoring probe v24, v232, External sensor3; own interface
		R0111,                           //monitoring probe v24, v232, External sensor3; own interface
		R0121,             //current loop 0mA - 20mA, Pt100 external probe, 
		//limits sw, two inputs, relay out; own interface
		R0122,                           //current loop 0mA - 20mA, Pt100 external probe, limits sw,
		//two inputs, relay out, DC supply; own interface
		R0141,								               //humidity + temperature, two inputs, DC supply; USB
		/// <summary>
		/// Numbering continues implicitly: R0110 is 257, R0110E 258, so R0841 is 263.
		/// </summary>
		R0841,                           //humidity sensor; own interface
		R3120,                    //monitoring probe v24, v232 sw; RS485
		R3631,                                //current 4-20 mA, external probe sw, USB
		R3541,                                //current 4-20 mA, external probe sw, USB
		R6011,                                //voltage, binar, relay out, diff pressure sw; USB
		R6021,                                //voltage, binar, relay out, diff pressure sw; USB
		R5011,                                //current 4-20mA, binar, relay out, diff pressure sw; USB
		R5021,                                //current 4-20mA, binar, relay out, diff pressure sw; USB
		R3121,                        //current, Pt100 external probe, limits sw, two inputs,  RS485
		/// <summary>
		/// The high byte starts a new family: 0x2 &lt;&lt; 8 | 1 gives 513, and the following
		/// members count up from there.
		/// </summary>
		S0110 = 0x2 << 0x8 | 1 << 0x0,         //Pt100 external probe, diff pressure sw, two inputs USB
		S0110E,                                //Pt100 external probe, diff pressure sw, two inputs; USB
		S0111,                          //Pt100+humidity external probes, diff pressure sw; USB
		S0121,                         //current loop, Pt100 external probe, limits sw,two inputs; USB
		S0122,                             //current loop, Pt100 external probe, limits sw, two inputs; USB
		S0141,                              // humidity + external temperature + display, two inputs; USB
		S0841,                                    // humidity + display; USB
		S3120,                                         //monitoring probe v24, v232 sw; RS485 + RS232 adapter
		S3631,                                //current 4-20 mA, external probe sw; USB
		S3541,                                //current 4-20 mA, external probe sw; USB
		S6011,                                //voltage, binar, diff pressure sw; USB
		S6021,                                //voltage, binar, diff pressure sw; USB
		S5011,                                //current 4-20mA, binar, diff pressure sw; USB
		S5021,                                //current 4-20mA, binar, diff pressure sw; USB
		S3121,                        //current, Pt100 external probe, limits sw, two inputs,  RS485 + RS232 adapter
		/// <summary>
		/// S members continue from S0110 = 513, so S7021 is 529; adding a member in the middle
		/// shifts all later ids.
		/// </summary>
		S7021, 			//2 Temperature, 2 humidity; USB
		S0110F,                          //monitoring probe v24, v232, External sensor3; USB
		S0111F,                   //monitoring probe v24, v232, External sensor3; USB
		S0541,                           //current loop 0mA - 20mA, Pt100, 2x humidity; USB
		S0442,                           //current loop 0mA - 20mA, temp.; USB
		S3532,                           //4-20mA 1x, humidity; USB
		S7841,                           // humidity, temp.; USB
		S0842,                           //humidity + temp. + display; USB
		S3120E,                          //RS485 + RS232 adapter
		/// <summary>
		/// Last S member; appending here leaves earlier ids unchanged, which is the only place to
		/// add without renumbering.
		/// </summary>
		S5141,                           // humidity, temp., 1xcurrent loop; USB
	}
}
