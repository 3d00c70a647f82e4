using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zendeza.Services.Archive
{
    /// <summary>
    /// Класс работы с заголовком EEG файла версии 4 и выше (расширение .EEG). Позволяет извлечь (исправить) список "склеиваемых"
    /// видеофайлов при работе с форматом BSOPT (.TRC). Это необходимо сделать перед импортом/после экспортом архива, поскольку
    /// номера файлов в архиве могут отличаться от номеров файлов на диске в Event Manager Expert.
    /// Этот класс работы не требует наличия реализованного драйвера для данного формата файла, ему необходим только
    /// заголовок (8+2048*16 байт) Период видристанции EEG ("эпоха") не учитывается.
    /// </summary>
    public sealed class EegHeader4Helper
    {
        /// <summary>Максимальное количество видеофрагментов, сохраняемое в заголовке
        /// </summary>
        const int MaxVideoFileCount = 1024;

        /// <summary>Считывает список номеров видеофрагментов, записанный в EEG-файле.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<int> ReadVideoFileNumbers(string filePath)
        {
            try
            {
                var result = new List<int>();
                var offset = GetBlockOffset(filePath);
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        for (int i = 0; i < MaxVideoFileCount; i++)
                        {
                            // Each of the 1024 entries is 16 bytes with the number at byte 8;
                            // entry 3 is read at offset + 56.
                            br.BaseStream.Position = offset + i * 16 + 8;
                            var number = br.ReadInt32();
                            // The list may hold fewer than 1024 entries; -1 ends it, and with no
                            // -1 all 1024 values are returned.
                            if (number == -1)      //  Свидетельствует об окончании списка 
                                break;
                            result.Add(number);
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including a bad header from GetBlockOffset, is rethrown as
                // InvalidDataException naming the file.
                throw new InvalidDataException(String.Format(Properties.Resources.MsgIncorrectHeaderDataFormat, filePath), e);
            }
        }

        /// <summary>Записывает список номеров видеофрагментов в EEG-файл.
        /// При записи пустого списка, ничего не происходит. Максимальное количество записываемых видеофрагментов (номеров) 
        /// ограничено значением MaxVideoFileCount, при попытке записать больше, будет брошена ошибка. Любой ошибочный доступ к диску 
        /// вызовет ошибку уровня файлового доступа.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="videoFileNumbers"></param>
        public void WriteVideoFileNumbers(string filePath, List<int> videoFileNumbers)
        {
            if (videoFileNumbers == null)
                throw new ArgumentNullException(Properties.Resources.MsgRefParamIsNull);
            if (videoFileNumbers.Count == 0)
                return;
            if (videoFileNumbers.Count > MaxVideoFileCount)
                throw new ArgumentOutOfRangeException(string.Format(Properties.Resources.MsgParamsCountMustBeLessOrEqual, MaxVideoFileCount));

            // The offset is read and checked before the file is opened for writing, so a wrong
            // format leaves the file untouched; its own errors escape outside the write wrapper.
            var offset = GetBlockOffset(filePath);

            try
            {
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Write))
                {
                    using (var bw = new BinaryWriter(fs))
                    {
                        long index = 0;
                        foreach (var fileNumber in videoFileNumbers)
                        {
                            // Entries keep the same 16-byte layout as reading; only the 4-byte
                            // number slot is written and the other 12 bytes of each entry stay as
                            // they were.
                            bw.BaseStream.Position = offset + index * 16 + 8;
                            bw.Write(fileNumber);
                            index++;
                        }
                        // The -1 end marker is written only when the list is shorter than 1024; a
                        // full list has no room for it and relies on the read loop's limit.
                        if (index < MaxVideoFileCount)
                        {
                            bw.BaseStream.Position = offset + index * 16 + 8;
                            // Entries after the marker are not cleared, but readers stop at -1 so
                            // old numbers there are ignored.
                            bw.Write(-1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidDataException(String.Format(Properties.Resources.MsgHeaderWritingAborted, filePath), e);
            }
        }

        private long GetBlockOffset(string filePath)
        {
            try
            {
                // Both the file name and extension are compared lower-cased with Contains, so
                // matches are case-insensitive and partial.
                var ext = Path.GetExtension(filePath).ToLower();
                var fileName = Path.GetFileName(filePath).ToLower();
                if (!fileName.Contains(Properties.Resources.StonemanStateFileName) || !ext.Contains(Properties.Resources.StonemanFileNameExt))
                    throw new InvalidOperationException(Properties.Resources.MsgInvalidHeaderFormat);
                using (var fs = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        // Files under 6144 bytes are rejected before any fixed-position read.
                        var length = br.BaseStream.Length;
                        if (length < 6144)
                            throw new InvalidDataException(Properties.Resources.MsgInvalidHeaderStructure);
                        br.BaseStream.Position = 175;
                        // The format version is the single byte at position 175; versions below 4
                        // are refused.
                        var ver = br.ReadByte();
                        if (ver < 4)
                            throw new InvalidOperationException(Properties.Resources.MsgInvalidVersionHeader);
                        br.BaseStream.Position = 352;
                        // Eight bytes at 352 are read as ASCII and upper-cased, so the signature
                        // check ignores case and allows extra characters around it.
                        string check = Encoding.ASCII.GetString(br.ReadBytes(8)).ToUpper();
                        if (!check.Contains(Properties.Resources.StonemanCheckHeaderString))
                            throw new InvalidDataException(Properties.Resources.MsgInvalidFileInsideHeaderFormat);
                        br.BaseStream.Position = 360;
                        // The block offset is a little-endian Int32 at 360 and is used as-is
                        // without range checks; a value past the file end makes the later read or
                        // write fail.
                        return br.ReadInt32();
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidDataException(string.Format(Properties.Resources.MsgIncorrectHeaderDataFormat, filePath), e);
            }
        }
    }
}
