// ReSharper disable once CheckNamespace
namespace Zendeza.Domain.Core.Archive.Types
{
	/// <summary>
	/// Every member carries an explicit int value, so the number, not the declaration order,
	/// identifies a file type; a value with no member, such as 13, still casts to this type without
	/// error.
	/// </summary>
	public enum ExamFileTypeId: int
	{
		EegTrace =	1,

		EpTrace = 2,

		EmgTrace = 3,

		ReportDocument = 4,

		EegVideo = 5,

		Paroxism = 6,

		Sleep = 7,

		Apnea = 8,

		Maps = 9,

		Slowp = 10,

		ReportWord = 11,

		PatMkr = 12,

		/// <summary>
		/// Numbering jumps here from 12 to 20, leaving 13 through 19 without a named member.
		/// </summary>
		HEditReport = 20,

		EventsFile = 21,

		SmartEegResult = 22,

		IomTrace		    = 23,

		Anamnesis = 24,

		ExtInfo = 25,

		Hypnogram = 26,

		AbnormalActivity = 27,

		Events = 28,

		ApneaExt = 29,

		Weeg = 30,

		/// <summary>
		/// evoked
		/// </summary>
		Evoked = 32,

		/// <summary>
		/// 31 is skipped, so Evoked at 32 follows Weeg at 30.
		/// </summary>
		SepSl = 33,

		SepIl = 34,

		Aep = 35,

		Vep = 36,

		Baep = 37,

		Mep = 38,

		P300 = 39,

		Cnv = 40,

		Mmn = 41,

		Ep11 = 42,
		Ep12 = 43,
		Ep13 = 44,
		Ep14 = 45,
		Ep15 = 46,
		Ep16 = 47,

		Spo = 48,

		Vol = 49,

		Vcm = 50,
		Vcs = 51,

		Rep = 52,

		Hrefl = 53,

		Fwave = 54,

		Blink = 55,

		Sfemg = 56,

		Ssr = 57,

		Rr = 58,

		Pem = 59,

		Muap = 60,

		Emg14 = 61,
		Emg15 = 62,
		Emg16 = 63,

		MacroEmg = 64,

		Cnv2 = 65,

		CognitiveEp = 66,

		/// <summary>
		/// evokedIOM
		/// </summary>
		EvokedIom = 67,

		/// <summary>
		/// From here to 84, most names repeat earlier members with an Iom suffix at a distinct
		/// higher value, for example SepSl at 33 and SepSlIom at 68.
		/// </summary>
		SepSlIom = 68,

		SepIlIom = 69,

		AepIom = 70,

		VepIom = 71,

		BaepIom = 72,

		MepIom = 73,

		P300Iom = 74,

		Ep9Iom = 75,

		Ep10Iom = 76,

		Ep11Iom = 77,

		Ep12Iom = 78,

		Ep13Iom = 79,

		Ep14Iom = 80,

		Ep15Iom = 81,

		Ep16Iom = 82,

		CnvIom = 83,

		CognitiveIom = 84,

		/// <summary>
		/// 85 through 89 have no member, and numbering resumes at 90.
		/// </summary>
		Ambulatory	= 90,

		DataAverage = 91,

		DataAverageWideBand = 92,

		Fft = 93,

		Mri = 94,

		Join = 95,

		ReportWav = 96,

		Mune = 97,

		Inching = 98,

		Collision = 99,

		FileBmp = 100,
		FileJpg = 101,
		FilePowerPoint = 102,
		FileWord = 103,
		FileExcel = 104,
		FileAccess = 105,
		FileEdf = 106,
		/// <summary>
		/// 108 is unused, and the next member, AmbPsg, takes 109.
		/// </summary>
		FilePdf = 107,
		/// <summary>
		/// 600 AMb PSG
		/// </summary>
		AmbPsg = 109,
		/// <summary>
		/// EEG PSG(SD)
		/// </summary>
		EegPsg = 110,
		/// <summary>
		/// .PSG.txt
		/// </summary>
		PsgSetup = 111,
		/// <summary>
		/// .PSGNotes.txt
		/// </summary>
		PsgNotes = 112,
		/// <summary>
		/// .Support.txt
		/// </summary>
		PsgSupport = 113,
		/// <summary>
		/// SupportWeb.zip
		/// </summary>
		PsgSupportWeb = 114,
		PsgReport = 115,
		AmbAmZip = 116,
		/// <summary>
		/// .AmZip
		/// </summary>
		EegAmZip = 117,
		AmbOsg = 118,
		EegOsg = 119,
		EegMoberg = 120,
		/// <summary>
		/// The Persyst members run contiguously from 121 to 132, the highest value defined.
		/// </summary>
		PersystLay = 121,
		PersystAr = 122,
		PersystRaw = 123,
		PersystAf1 = 124,
		PersystAf2 = 125,
		PersystMmx = 126,
		PersystIndx = 127,
		PersystMg2NtfXml = 128,
		PersystMg2Xml = 129,
		PersystMg2 = 130,
		PersystSd4 = 131,
		PersystPreset = 132,
	}
}
