using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Validators;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace PeopleCounterSetupTool.Helpers
{
	#region CounterConfigWorkerHelper

	/// <summary>
	/// Owns one BackgroundWorker per device job; each job is started, and its completion and
	/// progress handlers are attached, by WorkerType, and every DoWork sets e.Result to the unit on
	/// success or null on failure.
	/// </summary>
	class CounterConfigWorkerHelper
	{
		#region Declarations

		BackgroundWorker m_getFlashTable = new BackgroundWorker();
		BackgroundWorker m_programWorker = new BackgroundWorker();
		BackgroundWorker m_saveNodeListWorker = new BackgroundWorker();
		BackgroundWorker m_workerPermanent = new BackgroundWorker();
		BackgroundWorker m_resetWorker = new BackgroundWorker();
		BackgroundWorker m_defaultsPart1Worker = new BackgroundWorker();
		BackgroundWorker m_defaultsPart2Worker = new BackgroundWorker();
		BackgroundWorker m_saveVideoIDsWorker = new BackgroundWorker();
		BackgroundWorker m_permVideoIDsWorker = new BackgroundWorker();

		public enum WorkerType { GET_FLASH_TABLE, PROGRAM_UNIT, SAVE_NODE_LIST, PERMANENT_UNIT, RESET_ERRORS_AND_WARNINGS, DEFAULT_UNIT_PART1, DEFAULT_UNIT_PART2, SAVE_VIDEO_IDS, PERM_VIDEO_IDS };

		#endregion

		#region Constructor

		public CounterConfigWorkerHelper()
		{
			this.m_getFlashTable.DoWork += new DoWorkEventHandler(m_getFlashTable_DoWork);
			this.m_programWorker.DoWork += new DoWorkEventHandler(m_programWorker_DoWork);
			this.m_saveNodeListWorker.DoWork += new DoWorkEventHandler(m_saveNodeListWorker_DoWork);
			this.m_workerPermanent.DoWork += new DoWorkEventHandler(m_workerPermanent_DoWork);
			this.m_resetWorker.DoWork += new DoWorkEventHandler(m_resetWorker_DoWork);
			this.m_defaultsPart1Worker.DoWork += new DoWorkEventHandler(m_defaultsPart1Worker_DoWork);
			this.m_defaultsPart2Worker.DoWork += new DoWorkEventHandler(m_defaultsPart2Worker_DoWork);
			this.m_saveVideoIDsWorker.DoWork += new DoWorkEventHandler(m_saveVideoIDsWorker_DoWork);
			this.m_permVideoIDsWorker.DoWork += new DoWorkEventHandler(m_permVideoIDsWorker_DoWork);
		}

		#endregion

		#region Public Function Implementations

		/// <summary>
		/// An unknown WorkerType is ignored silently here, while the progress methods assert on it.
		/// </summary>
		public void AddCompleteHandler(WorkerType workerType, RunWorkerCompletedEventHandler handler)
		{
			switch (workerType)
			{
				case WorkerType.GET_FLASH_TABLE:
					this.m_getFlashTable.RunWorkerCompleted += handler;
					break;
				case WorkerType.PROGRAM_UNIT:
					this.m_programWorker.RunWorkerCompleted += handler;
					break;
				case WorkerType.SAVE_NODE_LIST:
					this.m_saveNodeListWorker.RunWorkerCompleted += handler;
					break;
				case WorkerType.PERMANENT_UNIT:
					this.m_workerPermanent.RunWorkerCompleted += handler;
					break;
				case WorkerType.RESET_ERRORS_AND_WARNINGS:
					this.m_resetWorker.RunWorkerCompleted += handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART1:
					this.m_defaultsPart1Worker.RunWorkerCompleted += handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART2:
					this.m_defaultsPart2Worker.RunWorkerCompleted += handler;
					break;
				case WorkerType.SAVE_VIDEO_IDS:
					this.m_saveVideoIDsWorker.RunWorkerCompleted += handler;
					break;
				case WorkerType.PERM_VIDEO_IDS:
					this.m_permVideoIDsWorker.RunWorkerCompleted += handler;
					break;
				default:
					break;
			}
		}

		public void RemoveCompleteHandler(WorkerType workerType, RunWorkerCompletedEventHandler handler)
		{
			switch (workerType)
			{
				case WorkerType.GET_FLASH_TABLE:
					this.m_getFlashTable.RunWorkerCompleted -= handler;
					break;
				case WorkerType.PROGRAM_UNIT:
					this.m_programWorker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.SAVE_NODE_LIST:
					this.m_saveNodeListWorker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.PERMANENT_UNIT:
					this.m_workerPermanent.RunWorkerCompleted -= handler;
					break;
				case WorkerType.RESET_ERRORS_AND_WARNINGS:
					this.m_resetWorker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART1:
					this.m_defaultsPart1Worker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART2:
					this.m_defaultsPart2Worker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.SAVE_VIDEO_IDS:
					this.m_saveVideoIDsWorker.RunWorkerCompleted -= handler;
					break;
				case WorkerType.PERM_VIDEO_IDS:
					this.m_permVideoIDsWorker.RunWorkerCompleted -= handler;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Turns on WorkerReportsProgress as a side effect; without at least one progress handler
		/// added, the DoWork methods skip every ReportProgress call, because ReportProgress throws
		/// when reporting is off.
		/// </summary>
		public void AddProgressHandler(WorkerType workerType, ProgressChangedEventHandler handler)
		{
			switch (workerType)
			{
				case WorkerType.GET_FLASH_TABLE:
					this.m_getFlashTable.WorkerReportsProgress = true;
					this.m_getFlashTable.ProgressChanged += handler;
					break;
				case WorkerType.PROGRAM_UNIT:
					this.m_programWorker.WorkerReportsProgress = true;
					this.m_programWorker.ProgressChanged += handler;
					break;
				case WorkerType.SAVE_NODE_LIST:
					this.m_saveNodeListWorker.WorkerReportsProgress = true;
					this.m_saveNodeListWorker.ProgressChanged += handler;
					break;
				case WorkerType.PERMANENT_UNIT:
					this.m_workerPermanent.WorkerReportsProgress = true;
					this.m_workerPermanent.ProgressChanged += handler;
					break;
				case WorkerType.RESET_ERRORS_AND_WARNINGS:
					this.m_resetWorker.WorkerReportsProgress = true;
					this.m_resetWorker.ProgressChanged += handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART1:
					this.m_defaultsPart1Worker.WorkerReportsProgress = true;
					this.m_defaultsPart1Worker.ProgressChanged += handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART2:
					this.m_defaultsPart2Worker.WorkerReportsProgress = true;
					this.m_defaultsPart2Worker.ProgressChanged += handler;
					break;
				case WorkerType.SAVE_VIDEO_IDS:
					this.m_saveVideoIDsWorker.WorkerReportsProgress = true;
					this.m_saveVideoIDsWorker.ProgressChanged += handler;
					break;
				case WorkerType.PERM_VIDEO_IDS:
					this.m_permVideoIDsWorker.WorkerReportsProgress = true;
					this.m_permVideoIDsWorker.ProgressChanged += handler;
					break;
				default:
					Debug.Assert(false);
					break;
			}
		}

		/// <summary>
		/// Leaves WorkerReportsProgress on after removal, so later runs still raise ProgressChanged
		/// with no listeners.
		/// </summary>
		public void RemoveProgressHandler(WorkerType workerType, ProgressChangedEventHandler handler)
		{
			switch (workerType)
			{
				case WorkerType.GET_FLASH_TABLE:
					this.m_getFlashTable.ProgressChanged -= handler;
					break;
				case WorkerType.PROGRAM_UNIT:
					this.m_programWorker.ProgressChanged -= handler;
					break;
				case WorkerType.SAVE_NODE_LIST:
					this.m_saveNodeListWorker.ProgressChanged -= handler;
					break;
				case WorkerType.PERMANENT_UNIT:
					this.m_workerPermanent.ProgressChanged -= handler;
					break;
				case WorkerType.RESET_ERRORS_AND_WARNINGS:
					this.m_resetWorker.ProgressChanged -= handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART1:
					this.m_defaultsPart1Worker.ProgressChanged -= handler;
					break;
				case WorkerType.DEFAULT_UNIT_PART2:
					this.m_defaultsPart2Worker.ProgressChanged -= handler;
					break;
				case WorkerType.SAVE_VIDEO_IDS:
					this.m_saveVideoIDsWorker.ProgressChanged -= handler;
					break;
				case WorkerType.PERM_VIDEO_IDS:
					this.m_permVideoIDsWorker.ProgressChanged -= handler;
					break;
				default:
					Debug.Assert(false);
					break;
			}
		}

		/// <summary>
		/// Each Start method pumps the UI message loop until the previous run of the same worker
		/// ends, since RunWorkerAsync throws if the worker is still busy; completion handlers can
		/// therefore run inside this loop before the new job starts.
		/// </summary>
		public void StartGetFlashTableWorker(VirtualBlackfinGroup vbfg)
		{
			while (m_getFlashTable.IsBusy)
				App.DoEvents();
			m_getFlashTable.RunWorkerAsync(vbfg);
		}

		public void StartProgramWorker(VirtualBlackfin vbf)
		{
			while (this.m_programWorker.IsBusy)
				App.DoEvents();
			this.m_programWorker.RunWorkerAsync(vbf);
		}

		public void StartSaveNodeListWorker(VirtualBlackfin vbf)
		{
			while (m_saveNodeListWorker.IsBusy)
				App.DoEvents();
			m_saveNodeListWorker.RunWorkerAsync(vbf);
		}

		public void StartPermanentWorker(VirtualBlackfin vbf)
		{
			while (m_workerPermanent.IsBusy)
				App.DoEvents();
			m_workerPermanent.RunWorkerAsync(vbf);
		}

		public void StartResetErrorsAndWarningsWorker(VirtualBlackfin vbf)
		{
			while (m_resetWorker.IsBusy)
				App.DoEvents();
			m_resetWorker.RunWorkerAsync(vbf);
		}

		public void StartDefaultsWorkerPart1(VirtualBlackfin vbf)
		{
			while (m_defaultsPart1Worker.IsBusy)
				App.DoEvents();
			m_defaultsPart1Worker.RunWorkerAsync(vbf);
		}

		public void StartDefaultsWorkerPart2(VirtualBlackfin vbf)
		{
			while (m_defaultsPart2Worker.IsBusy)
				App.DoEvents();
			m_defaultsPart2Worker.RunWorkerAsync(vbf);
		}

		public void StartSaveVideoIDs(List<VirtualBlackfin> videoUnits)
		{
			while (m_saveVideoIDsWorker.IsBusy)
				App.DoEvents();
			m_saveVideoIDsWorker.RunWorkerAsync(videoUnits);
		}

		public void StartPermVideoIDs(List<VirtualBlackfin> videoUnits)
		{
			while (m_permVideoIDsWorker.IsBusy)
				App.DoEvents();
			m_permVideoIDsWorker.RunWorkerAsync(videoUnits);
		}

		/// <summary>
		/// Writes every flagged entry plus the 0xFFFF end marker to each unit in turn, stopping at
		/// the first failed write with a null result; nothing is made permanent here, which is the
		/// job of the perm worker.
		/// </summary>
		void m_saveVideoIDsWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			List<VirtualBlackfin> videoIDUnits = e.Argument as List<VirtualBlackfin>;

			e.Result = videoIDUnits;

			// Each unit reports an equal share of 100, at least 1; for example, 3 units give 33
			// each. An empty list divides to infinity, which casts to an undefined int, and a null
			// list throws before the null check below.
			int percentDone = (int)(100.0 / videoIDUnits.Count);
			if (percentDone <= 0)
				percentDone = 1;

			// Process all video unit flash table updates
			if (null != videoIDUnits && videoIDUnits.Count > 0)
			{
				foreach (VirtualBlackfin vbf in videoIDUnits)
				{
					// Write the flash entry directly
					foreach (BlackfinFlashEntry flashEntry in vbf.FlashTable.FlashEntries)
					{
						if (flashEntry.updated)
						{
							if (!vbf.WriteSetFlashTableEntry(flashEntry))
							{
								e.Result = null;
								// Keeping the flag means a later save pass tries this entry
								// again.
								flashEntry.updated = true;
								return;
							}
							else
								flashEntry.updated = false;
						}
					}

					// Set flash table end
					BlackfinFlashEntry end = new BlackfinFlashEntry();
					// 0xFFFF marks the end of the table so the unit knows the sequence of entries
					// is complete.
					end.KeyID = 0xFFFF;
					if (!vbf.WriteSetFlashTableEntry(end))
					{
						e.Result = null;
						return;
					}

					// Report writing individual device to flash finished (leaving the rest to program all units together)
					if (m_saveVideoIDsWorker.WorkerReportsProgress)
						m_saveVideoIDsWorker.ReportProgress(percentDone);
				}
			}
		}

		/// <summary>
		/// Makes the written table permanent on each unit, stopping at the first failure; 100 is
		/// still reported at the end, even on failure.
		/// </summary>
		void m_permVideoIDsWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			List<VirtualBlackfin> videoIDUnits = e.Argument as List<VirtualBlackfin>;

			e.Result = videoIDUnits;

			int percentDone = (int)(100.0 / videoIDUnits.Count);
			if (percentDone <= 0)
				percentDone = 1;

			// Process all video unit flash table updates
			if (null != videoIDUnits && videoIDUnits.Count > 0)
			{
				foreach (VirtualBlackfin vbf in videoIDUnits)
				{
					// Write to flash
					if (!vbf.WriteFlashWriteTable())
					{
						e.Result = null;
						break;
					}

					// Report writing individual device to flash finished (leaving the rest to program all units together)
					if (m_permVideoIDsWorker.WorkerReportsProgress)
						m_permVideoIDsWorker.ReportProgress(percentDone);
				}
			}

			if (m_permVideoIDsWorker.WorkerReportsProgress)
				m_permVideoIDsWorker.ReportProgress(100);
		}

		#endregion

		#region Private Function Implementation

		/// <summary>
		/// Reads the table, build version, production data and the whole diagnostic log of every
		/// unit in the group; e.Result ends as the last unit read, or null if a read failed. A
		/// failed table read does not stop the later steps for that unit.
		/// </summary>
		void m_getFlashTable_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfinGroup vbfg = e.Argument as VirtualBlackfinGroup;
			e.Result = null;
			bool tableReadFailed = false;

			foreach (VirtualBlackfin vbf in vbfg.AllVirtualBlackfins)
			{
				if (null != vbf)
				{
					e.Result = vbf; // Use the result whether it passes or fails as the name of the unit
					if (m_getFlashTable.WorkerReportsProgress)
						m_getFlashTable.ReportProgress(0);

					if (!vbf.WriteGetFlashTable())
					{
						e.Result = null;
						tableReadFailed = true;
					}

					if (m_getFlashTable.WorkerReportsProgress)
						m_getFlashTable.ReportProgress(25);
					System.Threading.Thread.Sleep(100); // Gives UI a chance to catch-up

					vbf.WriteGetBuildVersion(true);
					if (m_getFlashTable.WorkerReportsProgress)
						m_getFlashTable.ReportProgress(50);
					System.Threading.Thread.Sleep(100); // Gives UI a chance to catch-up

					vbf.WriteGetProductionData();
					if (m_getFlashTable.WorkerReportsProgress)
						m_getFlashTable.ReportProgress(75);
					System.Threading.Thread.Sleep(100); // Gives UI a chance to catch-up

					// Copy the log if the log info was read
					if (vbf.WriteGetDiagnosticsLogInfo())
					{
						// Copy log from device
						uint k = vbf.DeviceLog.FirstEntry;
						uint j = vbf.DeviceLog.NextEntry;
						// The log is fetched in packets of 50 entries; for example, first 10 and
						// next 135 give 2 full packets, covering 10-59 and 60-109, and a remainder
						// of 25. The subtraction is unsigned, so a next entry below the first
						// wraps to a very large count.
						uint total = ((j - k) / 50); // Number of packets to send
						uint remainder = ((j - k) % 50); // Remainder during send

						uint seq = k;
						uint last = 0;

						// This is a fixed value, not a running total, so each packet reports the
						// same percentage, which is 0 until there are at least 100 packets.
						uint readFillAmount = total / 100;
						// A packet covers seq to seq + 49 inclusive, which is 50 entries.
						uint count = 49; 

						for (; total != 0; total--)
						{
							last = seq + count;

							if (!vbf.WriteGetDiagnosticsLog(seq, last))
							{
								e.Result = null;
								return;
							}

							if (m_getFlashTable.WorkerReportsProgress)
								m_getFlashTable.ReportProgress((int)readFillAmount);

							seq = last + 1;
						}

						// Write remainder (less than 50) if any
						if (remainder != 0)
						{
							// Like the full packets, the range is inclusive: it ends at the last
							// entry, NextEntry - 1.
							if (!vbf.WriteGetDiagnosticsLog(seq, seq + remainder - 1))
							{
								e.Result = null;
								return;
							}
						}
					}
					else
					{
						e.Result = null;
						return;
					}
				}

				// Reported once per group entry, including null entries.
				if (m_getFlashTable.WorkerReportsProgress)
					m_getFlashTable.ReportProgress(100);
			}

			if (tableReadFailed)
				e.Result = null;
		}

		/// <summary>
		/// First half of the factory reset: resets the flash, waits, and reads back the defaulted
		/// table. It is split from part 2 so the caller can act between the two while the unit
		/// reboots.
		/// </summary>
		void m_defaultsPart1Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			int percentDone = 9;
			e.Result = null;

			if (null != vbf)
			{
				e.Result = vbf; // Use the result whether it passes or fails as the name of the unit
				if (m_defaultsPart1Worker.WorkerReportsProgress)
					m_defaultsPart1Worker.ReportProgress(0);

				if (!vbf.WriteFlashReset())
				{
					e.Result = null;
					return;
				}

				// Two seconds lets the unit settle after the reset before it is queried.
				Thread.Sleep(2000); // Let device stablize before reading flash table

				// Read back the flash table
				if (!vbf.WriteGetFlashTable())
				{
					e.Result = null;
					return;
				}

				if (m_defaultsPart1Worker.WorkerReportsProgress)
					m_defaultsPart1Worker.ReportProgress(percentDone);

				Thread.Sleep(2000); // Give device time to reboot before changing COM port address in worker part2
			}
		}

		/// <summary>
		/// Second half of the factory reset: rewrites entry 0x1E00 on builds newer than the CAN I/O
		/// minimum, then reads the table back and writes the extended world info. Any failure
		/// leaves a null result.
		/// </summary>
		void m_defaultsPart2Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			int percentDone = 9;
			e.Result = null;

			if (null != vbf)
			{
				e.Result = vbf; // Use the result whether it passes or fails as the name of the unit

				// Change the Com Port address
				if (BuildVersionValidator.BuildRevisionGreaterThan(vbf.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
				{
					List<BlackfinFlashEntry> changedFlashEntries = new List<BlackfinFlashEntry>();
					// FindFlashEntry's result is added unchecked; the entry must exist in the
					// table read back in part 1.
					changedFlashEntries.Add(vbf.FlashTable.FlashEntries.FindFlashEntry((ushort)0x1E00));
					if (!vbf.WriteSetFlashTableEntries(changedFlashEntries))
					{
						e.Result = null;
						return;
					}
				}

				if (m_defaultsPart2Worker.WorkerReportsProgress)
					m_defaultsPart2Worker.ReportProgress(percentDone);

				// Read back the flash table
				if (!vbf.WriteGetFlashTable())
				{
					e.Result = null;
					return;
				}

				if (m_defaultsPart2Worker.WorkerReportsProgress)
					m_defaultsPart2Worker.ReportProgress(percentDone);

				// Write World Info Extended too
				if (!vbf.WriteWorldInfoExtended())
				{
					e.Result = null;
					return;
				}
			}

			if (m_defaultsPart2Worker.WorkerReportsProgress)
				m_defaultsPart2Worker.ReportProgress(100); // Finished part 2

		}

		/// <summary>
		/// Clears the device log, then reads it back by explicit index ranges rather than a global
		/// read, so the next read begins at the first entry even if part of this one was missed.
		/// </summary>
		void m_resetWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			e.Result = null;

			if (null != vbf)
			{
				e.Result = vbf;

				// Clear the existing log on the device
				if (!vbf.WriteGetDiagnosticsLogClear())
				{
					e.Result = null;
					return;
				}

				// We are going to force a read back of the log so we can verify it is in fact
				// empty. IF for some reason we WERE to miss any of the log during a read back we
				// must force the next group to read from the first entry.
				// In order to do this we need to send the Diag's Log. Command for a specific index
				// range and not issue a global read back command.

				// Make sure we have the latest log info
				if (vbf.WriteGetDiagnosticsLogInfo())
				{
					// Copy log from device
					uint k = vbf.DeviceLog.FirstEntry;
					uint j = vbf.DeviceLog.NextEntry;
					uint total = ((j - k) / 50); // Number of packets to send to get complete log
					uint remainder = ((j - k) % 50); // Remainder of the division operation above

					uint seq = k;
					uint last = 0;
					// This is the same fixed per-packet value as in the table read, so it stays 0
					// below 100 packets.
					uint readFillAmount = total / 100;
					uint count = 49;
					uint barFill = readFillAmount;

					for (; total != 0; total--)
					{
						last = seq + count;

						if (!vbf.WriteGetDiagnosticsLog(seq, last))
						{
							e.Result = null;
							return;
						}

						if (m_resetWorker.WorkerReportsProgress)
							m_resetWorker.ReportProgress((int)barFill);

						seq = last + 1;
					}

					// Write remainder (less than 50) if any
					if (remainder != 0)
					{
						if (!vbf.WriteGetDiagnosticsLog(seq, seq + remainder - 1))
						{
							e.Result = null;
							return;
						}
					}
				}
				else
				{
					e.Result = null;
					return;
				}

				
			}

			if (m_resetWorker.WorkerReportsProgress)
				m_resetWorker.ReportProgress(100);
		}

		/// <summary>
		/// Makes the current table permanent; a failed write still reports 100 but leaves a null
		/// result.
		/// </summary>
		void m_workerPermanent_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			e.Result = null;

			if (null != vbf)
			{
				e.Result = vbf; // Use the result whether it passes or fails as the name of the unit
				if (m_workerPermanent.WorkerReportsProgress)
					m_workerPermanent.ReportProgress(0);
				
				// Write to flash
				if (!vbf.WriteFlashWriteTable())
					e.Result = null;
			}

			if (m_workerPermanent.WorkerReportsProgress)
				m_workerPermanent.ReportProgress(100);
		}

		/// <summary>
		/// Assumes the world info is already stored, so it only sends the end marker and makes the
		/// table permanent; unlike the other workers, both steps run even if the first one fails.
		/// </summary>
		void m_saveNodeListWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			
			// WorldInfo is already in flash by this point, so only need to set the EOT
			List<ushort> eotNodeParam = new List<ushort>();
			// This is sent as a key list, 0x1805 and then 0xFFFF, which ends the transmission.
			eotNodeParam.Add((ushort)0x1805);
			eotNodeParam.Add((ushort)0xFFFF);

			e.Result = null;

			if (null != vbf)
			{
				e.Result = vbf; // Use the result whether it passes or fails as the name of the unit

				if (m_saveNodeListWorker.WorkerReportsProgress)
					m_saveNodeListWorker.ReportProgress(25);

				// Set the EndOfTransmission
				if (!vbf.WriteSetFlashTableEntries(eotNodeParam))
					e.Result = null;

				if (m_saveNodeListWorker.WorkerReportsProgress)
					m_saveNodeListWorker.ReportProgress(50);

				// Write to flash
				if (!vbf.WriteFlashWriteTable())
					e.Result = null;
			}

			if (m_saveNodeListWorker.WorkerReportsProgress)
				m_saveNodeListWorker.ReportProgress(100);
		}

		/// <summary>
		/// Sends every flagged key in a single call ending with 0xFFFF, waits for the unit to apply
		/// them, then writes the extended world info.
		/// </summary>
		void m_programWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
			e.Result = null;

			if (null != vbf)
			{
				int num = 0;
				e.Result = vbf; // Use the result whether it passes or fails as the name of the unit

				// The worker sends the new flash table to the device one parameter at a time,
				// with no intervening response pkts.  So we grab all updated KeyIDs and send
				// them all to the device in a single worker function call.
				List<ushort> updatedKeyIDsList = new List<ushort>();

				foreach (BlackfinFlashEntry flashEntry in vbf.FlashTable.FlashEntries)
				{
					if (flashEntry.updated)
						updatedKeyIDsList.Add(flashEntry.KeyID);

					// Provide progress update every 20 params
					if (0 == (++num % 20))
						if (m_programWorker.WorkerReportsProgress)
							m_programWorker.ReportProgress(2);
				}

				// Always terminate the table update with EOT
				updatedKeyIDsList.Add((ushort)0xFFFF);

				// Reprogram the flash parameters
				if (!vbf.WriteSetFlashTableEntries(updatedKeyIDsList))
				{
					e.Result = null;
					// On failure, every update flag is cleared so that no later save retries the
					// rejected values.
					foreach (BlackfinFlashEntry flashEntry in vbf.FlashTable.FlashEntries)
					{
						if (flashEntry.updated)
							flashEntry.updated = false; // Avoid saving later if this fails
					}
					return;
				}
					
				// Allow time for system controller to apply new settings before reading the map info
				System.Threading.Thread.Sleep(2000);
				
				if (m_programWorker.WorkerReportsProgress)
					m_programWorker.ReportProgress(50);

				// Write the world info to finish the save
				if (!vbf.WriteWorldInfoExtended())
				{
					e.Result = null;
					return;
				}
			}
			
			if (m_programWorker.WorkerReportsProgress)
				m_programWorker.ReportProgress(100);
		}

		#endregion
	}

	#endregion // CounterConfigWorkerHelper
}
