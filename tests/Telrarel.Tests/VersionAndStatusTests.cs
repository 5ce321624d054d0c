/*
 * Tests the version strings known to RDAM_Version and how they map to compat levels and file
 * types. It also checks that converter statuses combine with +, the flag helpers on statuses,
 * severities and output options, and how ABFConverterResult builds up warnings and errors.
 */
using System;
using Telrarel.ABFCvt;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class VersionAndStatusTests
    {
        [Fact]
        public void VersionStringsCompatsAndFileTypes()
        {
            Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, RDAM_Version.GetCompat("RDAMm v001.00"));
            Assert.Equal("RDAMx v001.00", RDAM_Version.GetLatestVersion(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1));
            // An unknown compat gives an empty string instead of throwing.
            Assert.Equal("", RDAM_Version.GetLatestVersion(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK));
            Assert.Equal(RDAM_FILE_TYPE.RDAM_FILE_RAWPROC, RDAM_Version.GetFileType("RDAM v001.01"));
            Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK, RDAM_Version.GetCompat(RDAM_FILE_TYPE.RDAM_FILE_UNDEF));
            // Only known strings map: "RDAM v001.00" and the lowercase "rdam" prefix both throw.
            Assert.Throws<NotSupportedException>(() => RDAM_Version.GetFileType("RDAM v001.00"));
            Assert.Throws<NotSupportedException>(() => RDAM_Version.GetCompat("rdam v001.01"));
        }

        [Fact]
        public void StatusMergeAndFlagChecks()
        {
            var a = new CONVERTER_STATUS_RETVAL { RawType = RawFileType.ThermoRaw, Status = CONVERTER_STATUS_VALUES.SrcNotFound, Severity = CONVERTER_STATUS_SEVERITY.Waring, Message = "a" };
            var b = new CONVERTER_STATUS_RETVAL { RawType = RawFileType.WatersRaw, Status = CONVERTER_STATUS_VALUES.DestExists, Severity = CONVERTER_STATUS_SEVERITY.Error, Message = "b" };
            var m = a + b;
            Assert.Equal(RawFileType.Any, m.RawType);
            Assert.True(m.Status.IsSrcFileNotFound() && m.Status.IsDestFileAlreadyExists());
            Assert.False(m.Status.IsInvalidDestExt());
            Assert.True(m.Severity.IsWarning() && m.Severity.IsError());
            Assert.Equal("a\nb", m.Message);
            Assert.Equal(RawFileType.ThermoRaw, (a + a).RawType);

            var opt = RDAM_OUTFILE_OPTIONS.AllForSingleFile;
            Assert.True(opt.IsAppend() && opt.IsMultiMeasure() && opt.IsAnnotated() && opt.IsBackupDest());
            Assert.False(opt.IsOverwrite() || opt.IsSeparateFiles());
        }

        [Fact]
        public void ConverterResultFlagsAndMessages()
        {
            // A fresh result is OK. Each warning or error sets its flag for good and adds its text
            // followed by Environment.NewLine.
            var r = new ABFConverterResult();
            Assert.True(r.IsOK);
            r.warning("w");
            Assert.True(r.IsWarning && !r.IsError);
            r.runtimeError("e");
            Assert.True(r.IsError && r.IsWarning && !r.IsOK);
            Assert.Equal("w" + Environment.NewLine + "e" + Environment.NewLine, r.Message);
        }
    }
}
