/*
 * Keeps diagnostic entries, each with an id, size, ready flag and a ten-byte buffer, in an
 * observable list, and finds one by id with a linear scan.
 */
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace DorlaTia.BlackfinCore
{
    class DiagnosticTableEntry
    {
        public int m_size;
        public bool m_ready;
        public int m_id;
        public byte[] m_data = new byte[10];
    }

    class DiagnosticTable
    {
        private ObservableCollection<DiagnosticTableEntry> m_entries = new ObservableCollection<DiagnosticTableEntry>();

        public void AddDiagnosticTableEntry(DiagnosticTableEntry entry)
        {
            m_entries.Add(entry);
        }

        public DiagnosticTableEntry GetEntry(int id)
        {
            foreach (DiagnosticTableEntry entry in m_entries)
            {
                // With duplicate ids the earliest-added entry is returned, and no match returns
                // null.
                if (entry.m_id == id)
                {
                    return entry;
                }
            }

            return null;
        }
    }
}
