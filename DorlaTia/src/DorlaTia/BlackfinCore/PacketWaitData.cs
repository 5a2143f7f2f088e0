/*
 * Holds an immutable command and subcommand byte pair that compares equal, and hashes alike, to
 * any other instance with the same two bytes.
 */
namespace DorlaTia.BlackfinCore
{
	class PacketWaitData
	{
		public readonly byte command;
		public readonly byte subcommand;

		public PacketWaitData(byte c, byte s)
		{
			command = c;
			subcommand = s;
		}

		public override bool Equals(object obj)
		{
			PacketWaitData wd = obj as PacketWaitData;
			if (wd == null)
				return false;
			if (this.command != wd.command)
				return false;
			return subcommand == wd.subcommand;
		}

		public override int GetHashCode()
		{
			// Combines both bytes into one number; for example command 2 with subcommand 3 gives
			// 2*255+3 = 513.
			return (command * 255) + subcommand;
		}
	}
}
