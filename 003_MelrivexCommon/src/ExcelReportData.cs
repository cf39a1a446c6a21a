/*
 * Builds the Excel form of a financial report: raw lines are read and flattened into visible
 * report lines, then laid out into a balance sheet, profit and loss pages (one per trading account
 * when they are used), shared notes and an appropriation statement for retained earnings.
 * CreateRawData fills TradingAccounts, one per division, and the constructor needs that list
 * before it reads the divisions' lines. A single note counter, starting at 2, is passed by
 * reference through every ParseReportData call, so note numbers run on across sections. Each
 * section adds its note lines to Notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melrivex.Common
{
	public class ExcelReportData : ReportData
	{

		private IEnumerable<ReportLine> ReportLinesWithTradingAccounts { get; set; }
		/// <summary>
		/// Matched to report lines by COAId in ParseReportData. When exactly one record matches a
		/// line, its IsExpanded and IncludeNote decide how that line is shown, and the parse may
		/// overwrite those two flags on the record itself.
		/// </summary>
		public IEnumerable<LayoutRecord> LayoutRecords { get; set; }
		public IEnumerable<ReportSubReport> SubReports { get; set; }
		public IEnumerable<ReportLine> BalanceSheet { get; set; }
		public IEnumerable<ReportLine> ProfitAndLoss { get; set; }
		public IEnumerable<ReportLine> Notes { get; set; }
		public IEnumerable<ReportLine> AppropriationStatement { get; set; }
		/// <summary>
		/// Set in CreateRawData only when UseTradingAccounts is true; otherwise it is left
		/// unassigned.
		/// </summary>
		public IEnumerable<TradingAccount> TradingAccounts { get; set; }

		public ExcelReportData(
			IEnumerable<ReportColumn> reportColumns,
			IEnumerable<LayoutRecord> layoutRecords,
			IEnumerable<ReportSubReport> subReports,
			EntityType entityType, bool useTradingAccounts,
			bool keepCon = false
		) : base(reportColumns, entityType, useTradingAccounts, true)
		{

			ReportLineRepository reportLinesRepository = new ReportLineRepository();


			Notes = new List<ReportLine>();

			// With trading accounts, the main lines come from the combined RawData and are not
			// editable. Each division gets its own editable lines, limited to profit and loss,
			// whose ReportData points at the trading account rather than at this report.
			if (UseTradingAccounts)
			{
				ReportLines = reportLinesRepository.ReadAllFlat(RawData, this, editable: false, keepCon: keepCon).Where(r => r.IsVisible);
				ReportLines.ForEach(l => { l.ReportData = this; });
				// TradingAccounts must already be filled by CreateRawData at this point; a null
				// list would throw here.
				foreach (TradingAccount ta in TradingAccounts)
				{
					try
					{
						ta.ReportLines = reportLinesRepository.ReadAllFlat(ta.RawDataMain, this, editable: true, keepCon: true).Where(r => r.IsVisible && r.AccountAttributes.location == Location.ProfitAndLoss);
						ta.ReportLines.ForEach(l => { l.ReportData = ta; });
					}
					catch (Exception ex)
					{
						// The division name goes into the message so a failure can be traced to
						// one trading account, and the original exception is kept as the inner
						// one.
						throw new Exception("Unable to create individual report lines for " + ta.Division.Name + " trading account, " + ex.Message, ex);
					}
				}
			}
			else
			{
				ReportLines = reportLinesRepository.ReadAllFlat(RawDataMain, this, editable: true, keepCon: keepCon || UseTradingAccounts).Where(r => r.IsVisible);
				ReportLines.ForEach(l => { l.ReportData = this; });
			}

			LayoutRecords = layoutRecords;
			SubReports = subReports;

			// For example, if the balance sheet gives three accounts a note they get 2, 3 and 4,
			// and the next section starts numbering at 5.
			int noteCounter = 2;
			BalanceSheet = ParseReportData(
				reportLines: ReportLines,
				location: Location.BalanceSheet,
				noteCounter: ref noteCounter,
				notes: Notes
			);

			// Trading account pages are parsed before the main profit and loss, so their notes
			// take lower numbers than the main profit and loss notes.
			if (UseTradingAccounts)
			{
				foreach (TradingAccount tradingAccount in TradingAccounts)
				{
					try
					{
						tradingAccount.ProfitAndLoss = ParseReportData(
							reportLines: tradingAccount.ReportLines,
							location: Location.ProfitAndLoss,
							noteCounter: ref noteCounter,
							notes: Notes
						);
					}
					catch (Exception ex)
					{
						throw new Exception("Unable to create profit and loss layout for " + tradingAccount.Division.Name + " trading account, " + ex.Message, ex);
					}
				}
			}

			ProfitAndLoss = ParseReportData(
				reportLines: ReportLines,
				location: Location.ProfitAndLoss,
				noteCounter: ref noteCounter,
				notes: Notes
			);
			// Parsed last because it calls ParseReportData with the default-layout override, which
			// rewrites IsExpanded and IncludeNote on any layout records it matches.
			AppropriationStatement = ParseAppropriationStatement(ref noteCounter);
		}

		protected override void CreateRawData(bool keepCon = false)
		{
			ReportLineRepository reportLinesRepository = new ReportLineRepository();
			// The base is asked to keep con lines whenever trading accounts are used, whatever
			// keepCon says.
			base.CreateRawData(UseTradingAccounts || keepCon);

			if (UseTradingAccounts)
			{
				List<TradingAccount> tas = new List<TradingAccount>();
				foreach (Division division in Divisions)
				{
					TradingAccount ta = new TradingAccount(report: this, division: division);
					try
					{
						// Each division's lines are read through the trading account filter and
						// given the trading account as their ReportData. RawData and RawDataMain
						// then refer to the same list.
						ta.RawDataMain = reportLinesRepository.ReadAll(this, tradingAccountFilter: ta, keepCon: keepCon).ToList();
						ta.RawDataMain.ForEach(l => { l.ReportData = ta; });
						ta.RawData = ta.RawDataMain;
					}
					catch (Exception ex)
					{
						throw new Exception("Unable to create raw report data for " + division.Name + " trading account, " + ex.Message, ex);
					}

					tas.Add(ta);
				}
				TradingAccounts = tas;

				// The report's own RawData is then reassigned from a fresh ReadAll call made after
				// all trading accounts exist.
				RawData = reportLinesRepository.ReadAll(this, UseTradingAccounts, null, true);
			}
		}

		/// <summary>
		/// Lays out the lines for one location and returns the face lines. Note lines are added to
		/// Notes, and the next free note number is left in noteCounter. With
		/// overrideWithDefaultLayout every line is expanded and none gets a note.
		/// </summary>
		private IEnumerable<ReportLine> ParseReportData(IEnumerable<ReportLine> reportLines, Location location, ref int noteCounter, IEnumerable<ReportLine> notes, bool overrideWithDefaultLayout = false)
		{
			// Each line is paired with its layout record by COAId. Zero matches, or several, give
			// a fresh default LayoutRecord, so duplicate records are ignored rather than chosen
			// between.
			var layout = reportLines
				.GroupJoin(
					LayoutRecords,
					l => l.COAId,
					r => (int?)r.COAId,
					(l, r) => new { ReportLine = l, LayoutRecord = r.Count() == 1 ? r.ElementAt(0) : new LayoutRecord() }
				)
				.Where(l => l.ReportLine.AccountAttributes.location == location).ToList();
			// Level 1 lines are always shown expanded and are never moved into a note. Matched
			// record objects are changed in place, so the change persists for later calls.
			layout.Where(l => l.ReportLine.Level == 1 || overrideWithDefaultLayout).ForEach(l => { l.LayoutRecord.IsExpanded = true; l.LayoutRecord.IncludeNote = false; });
			// A line with a COA that is collapsed or has a note shows on the face as a single
			// rolled-up line.
			layout.ForEach(l => l.ReportLine.IsRolledUpHeader = (l.LayoutRecord.IncludeNote || !l.LayoutRecord.IsExpanded) && l.ReportLine.HasCOAId);
			List<ReportLine> COAswithNotes = layout.Where(l => l.LayoutRecord.IncludeNote && l.ReportLine.HasCOAId).Select(l => l.ReportLine).ToList();
			int noteStart = noteCounter;
			// Notes follow layout order from noteStart: with noteStart 5 and three noted lines
			// they get 5, 6 and 7, and noteCounter becomes 8. With no noted lines, noteCounter is
			// unchanged.
			COAswithNotes.ForEach(l => { l.Note = COAswithNotes.IndexOf(l) + noteStart; });
			if (!COAswithNotes.IsEmpty())
			{
				noteCounter = COAswithNotes.Max(l => l.Note) + 1;
			}
			// One blank instance is shared by every insertion below.
			ReportLine blank = CreateBlank(location);
			// The face keeps lines that are not rolled up and belong to no note, plus every level
			// 1 line.
			List<ReportLine> faceLayout = layout.Where(l => ((l.ReportLine.IsRolledUp == false && l.ReportLine.NoteMember == 0) || l.ReportLine.Level == 1)).Select(l => l.ReportLine).ToList();
			// Totals of type None or linked to a level 1 header, then totals of any other type,
			// each get a blank right after them. Both sets are materialized before any insert, so
			// faceLayout can grow during the loop while IndexOf finds each total's current
			// position.
			faceLayout
				.Where(l => l.Type == LineType.Total && (l.TotalLine.TotalType == TotalType.None || l.TotalLine.LinkedHeader.Level == 1))
				.ToList()
				.Concat(faceLayout.Where(l => l.Type == LineType.Total && l.TotalLine.TotalType != TotalType.None))
				.ToList()
				.ForEach(total =>
				{
					faceLayout.Insert(faceLayout.IndexOf(total) + 1, blank);
				});
			List<ReportLine> noteLayout = layout.Where(l => l.ReportLine.NoteMember != 0).Select(l => l.ReportLine).ToList();
			// Note lines are grouped by note number and keep their sort order within each note.
			noteLayout = noteLayout.OrderBy(l => l.NoteMember).ThenBy(l => l.SortOrder).ToList();
			foreach (ReportLine note in COAswithNotes)
			{
				ReportLine noteHeader = new ReportLine(this, new Sorting());
				noteHeader.AccountName = "Note " + note.Note + ": " + note.AccountName;
				noteHeader.Type = LineType.NoteHeader;
				noteHeader.ReportData = this;
				// A note's lines are those whose NoteMember equals its number. A note with no such
				// lines gets neither a header nor a closing blank.
				ReportLine firstNoteLine = noteLayout.FirstOrDefault(n => n.NoteMember == note.Note);
				if (firstNoteLine != null)
				{
					noteLayout.Insert(noteLayout.IndexOf(firstNoteLine), noteHeader);
				}
				ReportLine lastNoteLine = noteLayout.LastOrDefault(n => n.NoteMember == note.Note);
				if (lastNoteLine != null)
				{
					noteLayout.Insert(noteLayout.IndexOf(lastNoteLine) + 1, blank);
				}

			}
			// The totals are copied to a list first, so inserting blanks does not disturb the
			// loop.
			noteLayout.Where(l => l.Type == LineType.Total && l.TotalLine.TotalType != TotalType.None).ToList().ForEach(total =>
			{
				noteLayout.Insert(noteLayout.IndexOf(total) + 1, blank);
			});

			// Notes grows with every call, so it holds the note sections in the order the sections
			// were parsed.
			Notes = Notes.Concat(noteLayout);
			notes = notes.Concat(noteLayout);
			return faceLayout;
		}

		private ReportLine CreateBlank(Location location)
		{
			return new ReportLine(this, new Sorting()) { ReportData = this, Type = LineType.Blank, AccountAttributes = new AccountAttributes { location = location } };
		}

		/// <summary>
		/// Builds the retained earnings statement from copies of the main ReportLines. Each step
		/// writes a line to builder. On any exception, the log is attached to the reported error
		/// and the lines built so far are returned unparsed, so building the report carries on.
		/// </summary>
		private IEnumerable<ReportLine> ParseAppropriationStatement(ref int noteCounter)
		{
			List<ReportLine> appropriationStatement = new List<ReportLine>();

			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Appropriation Statement Log:");
			try
			{
				builder.AppendLine("Get retained earnings terminology");
				// The term is the COA name for 33000 set for this entity type, or Retained
				// Earnings when none is found.
				COAName retainedEarningsTermCOAName = new COANamesRepository().Find(new { COAId = 33000 }, false).FirstOrDefault(cn => cn.EntityTypeId == EntityType.Id);
				string retainedEarningsTerm = retainedEarningsTermCOAName == null ? "Retained Earnings" : retainedEarningsTermCOAName.AccountName;

				ReportLine blank = CreateBlank(Location.BalanceSheet);

				builder.AppendLine("Create Net Profit available for appropriation Header");
				ReportLine pAndLHeader = GetHeaderForAppropriation(33200, "Net Profit");

				ReportLine preTaxNetProfitForAppropriation = null;
				ReportLine netProfitForAppropriation = null;
				// Both profit lines are subtotals of the same copied header, so they start with
				// the same amounts.
				if (pAndLHeader != null)
				{
					preTaxNetProfitForAppropriation = Totals.CreateSubTotal(pAndLHeader, EntityType, "Profit (Loss) before Income Tax", "Total_1");
					netProfitForAppropriation = Totals.CreateSubTotal(pAndLHeader, EntityType, "Profit (Loss) available for Appropriation", "Total_1");

				}
				builder.AppendLine("Create Income Tax Header");
				ReportLine incomeTaxHeader = GetHeaderForAppropriation(76000, "Income Tax", 1);
				if (incomeTaxHeader != null)
				{
					incomeTaxHeader = Totals.CreateSubTotal(incomeTaxHeader, EntityType, "Income Tax Expense", "Line_2");
				}

				builder.AppendLine("Calculate pre-tax amounts");
				if (incomeTaxHeader != null)
				{
					// Tax lines are shown only when some tax balance is nonzero. In that case the
					// pre-tax line has the tax totals taken off it column by column, and the
					// after-tax line is renamed.
					if (incomeTaxHeader.Balances.Any(b => b != 0))
					{
						for (int i = 0; i < ColumnsCount; i++)
						{
							preTaxNetProfitForAppropriation.Balances[i] -= incomeTaxHeader.Totals[i];
						}

						appropriationStatement.Add(preTaxNetProfitForAppropriation);
						appropriationStatement.Add(incomeTaxHeader);
						netProfitForAppropriation.TotalLine.Name = "Profit (Loss) after Income Tax";
					}
				}
				if (netProfitForAppropriation != null)
				{
					appropriationStatement.Add(netProfitForAppropriation);
				}

				builder.AppendLine("Calculate opening balance of retained earnings");
				ReportLine openingRetainedEarnings =
					GetHeaderForAppropriation(33100, "Opening Balance of Retained Earnings");
				if (openingRetainedEarnings != null)
				{
					appropriationStatement.Add(Totals.CreateSubTotal(openingRetainedEarnings, EntityType,
						retainedEarningsTerm + " at the Beginning of the Period", "Line_2"));
				}

				// A group comes back empty when every line in it has zero balances, so an
				// adjustments section with no amounts is left out.
				appropriationStatement = appropriationStatement.Concat(AddSystemHeaderGroupForAppropriation(33500, "Adjustments to " + retainedEarningsTerm)).ToList();

				builder.AppendLine("Calculate amount available foor distribution");
				ReportLine adjustments = GetHeaderForAppropriation(33500, "Adjustments to Retained Earnings");
				// Starts as an isolated subtotal and adds, per column, the profit, opening and
				// adjustment totals, with a missing one counting as 0. For example, 100 profit, 40
				// opening and -10 adjustments add 130.
				ReportLine available = Totals.CreateIsolatedSubTotal(
					this,
					new AccountAttributes("E", Location.BalanceSheet, -1),
					"Total Available for Appropriation", "Total_1"
				);
				for (int i = 0; i < ColumnsCount; i++)
				{
					available.Balances[i] += (pAndLHeader == null ? 0M : pAndLHeader.Totals[i]) +
					                         (openingRetainedEarnings == null ? 0M : openingRetainedEarnings.Totals[i]) +
					                         (adjustments == null ? 0M : adjustments.Totals[i]);
				}
				appropriationStatement.Add(available);
				appropriationStatement.Add(blank);

				builder.AppendLine("Create distribution and transfer groups");
				// Distributions and transfers are given natural 1 on every line of their group.
				appropriationStatement =
					appropriationStatement.Concat(
						AddSystemHeaderGroupForAppropriation(33300, "Distributions", 1)).ToList();
				appropriationStatement =
					appropriationStatement.Concat(
						AddSystemHeaderGroupForAppropriation(33400, "Transfers to (from) Reserves", 1)).ToList();
				appropriationStatement.Add(blank);

				builder.AppendLine("Calculate closing balances");
				ReportLine closingRetainedEarnings = GetHeaderForAppropriation(33000, "Retained Earnings");
				// When the report has no 33000 line, the closing line is an isolated subtotal with
				// no report amounts added to it here.
				if (closingRetainedEarnings != null)
				{
					closingRetainedEarnings = Totals.CreateSubTotal(closingRetainedEarnings, EntityType,
						retainedEarningsTerm + " at the End of the Period", "Total_1");
				}
				else
				{
					closingRetainedEarnings = Totals.CreateIsolatedSubTotal(
						this,
						new AccountAttributes("E", Location.BalanceSheet, -1), retainedEarningsTerm + " at the End of the Period",
						"Total_1"
					);
				}
				appropriationStatement.Add(closingRetainedEarnings);

				// The override expands every line and gives none a note, so noteCounter does not
				// move. The copied lines were recast to balance-sheet location so that they pass
				// the location filter.
				return ParseReportData(appropriationStatement, Location.BalanceSheet, ref noteCounter, Notes, true);
			}
			catch (Exception ex)
			{
				Central.ReportError(new Exception(ex.Message + Environment.NewLine + builder, ex), new[] { "Appropriation Statement" });
				return appropriationStatement;
			}

		}

		/// <summary>
		/// This returns a shallow copy of the line for the COA id and of its system header, recast
		/// as a balance-sheet equity line without a note, so the original line is left alone. It
		/// returns null if no line has that id.
		/// </summary>
		private ReportLine GetHeaderForAppropriation(int id, string normalName = null, int natural = 0)
		{
			try
			{
				ReportLine line = ReportLines.FirstOrDefault(r => r.COAId == id);
				if (line == null)
				{
					return null;
				}
				line = line.ShallowCopy();
				line.SystemHeader = line.SystemHeader.ShallowCopy();
				line.Note = 0;
				line.IsRolledUpHeader = false;
				line.SystemHeader.ClassificationId = "E";
				// natural changes only the system header; the line's own attributes keep the
				// line's original natural.
				if(natural != 0)
					line.SystemHeader.Natural = natural;
				line.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, line.AccountAttributes.natural);
				if (line.Type == LineType.Total)
				{
					line.TotalLine.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, line.AccountAttributes.natural);
				}
				// The parent header is copied as well, so clearing its rolled-up flag and note
				// leaves the line shown in the main report alone.
				if (line.Header != null)
				{
					ReportLine header = line.Header.ShallowCopy();
					header.IsRolledUpHeader = false;
					header.Note = 0;
					line.Header = header;
				}
				return line;
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to find account header for " + (normalName ?? "Id " + id), ex);
			}
		}

		/// <summary>
		/// Returns the copied group for a system header, or an empty list when every balance in it
		/// is zero. A nonzero natural is written onto the COA, the system header and the attributes
		/// of each line, totals included.
		/// </summary>
		private IEnumerable<ReportLine> AddSystemHeaderGroupForAppropriation(int id, string normalName = null, int natural = 0)
		{
			List<ReportLine> group = GetSystemHeaderGroupForAppropriation(id, normalName).ToList();
			if (!group.Any(r => r.Balances.Any(b => b != 0)))
			{
				return new List<ReportLine>();
			}
			if (natural != 0)
			{
				group.ForEach(r =>
				{
					if (r.Type == LineType.COA)
					{
						r.COA.Natural = natural;
					}
					r.SystemHeader.Natural = natural;
					r.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, natural);
					if (r.Type == LineType.Total)
					{
						r.TotalLine.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, natural);
					}
				});
			}
			return group;
		}

		/// <summary>
		/// Copies the COA line for id, every line under that system header and every total linked
		/// to it, recast as balance-sheet equity lines without notes. Returns an empty list when
		/// the COA line itself is absent.
		/// </summary>
		private IEnumerable<ReportLine> GetSystemHeaderGroupForAppropriation(int id, string normalName = null)
		{
			try
			{
				IEnumerable<ReportLine> lines = ReportLines.Where(r => r.COAId == id || r.SystemHeader.Id == id || r.Type == LineType.Total && r.TotalLine.LinkedHeader.SystemHeader.Id == id);
				List<ReportLine> copiedLines = new List<ReportLine>();
				lines.ForEach(l =>
				{
					ReportLine copiedLine = l.ShallowCopy();
					copiedLine.Note = 0;
					copiedLine.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, copiedLine.AccountAttributes.natural);
					if (copiedLine.Type == LineType.Total)
					{
						copiedLine.TotalLine.AccountAttributes = new AccountAttributes("E", Location.BalanceSheet, copiedLine.AccountAttributes.natural);
					}
					copiedLines.Add(copiedLine);
				});
				ReportLine header = copiedLines.FirstOrDefault(l => l.COAId == id);
				if (header == null)
				{
					return new List<ReportLine>();
				}
				// The group's parent header is copied and set to level 1, so the group stands as a
				// top-level section.
				if (header.Header != null)
				{
					ReportLine calculatedHeader = header.Header.ShallowCopy();
					calculatedHeader.COA.Level = 1;
					calculatedHeader.IsRolledUpHeader = false;
					calculatedHeader.Note = 0;
					header.Header = calculatedHeader;
				}

				// Header, linked header and system header references are pointed at the copies
				// wherever the target is inside the group, so the copied group refers to itself
				// rather than to the original lines.
				copiedLines.ForEach(l =>
				{
					ReportLine calculatedMemberof =
						copiedLines.FirstOrDefault(cl => cl.COAId == l.MemberOf);
					if (calculatedMemberof != null)
					{
						l.Header = calculatedMemberof;
					}

					ReportLine calculatedLinkedHeader =
						copiedLines.FirstOrDefault(
							cl => l.TotalLine != null && cl.COAId == l.TotalLine.LinkedHeader.COAId);
					if (calculatedLinkedHeader != null)
					{
						l.TotalLine.LinkedHeader = calculatedLinkedHeader;
					}

					ReportLine calculatedSystemHeaderLine =
						copiedLines.FirstOrDefault(
							cl => l.SystemHeader != null && cl.COAId == l.SystemHeader.Id);
					if (calculatedSystemHeaderLine != null)
					{
						l.SystemHeader = calculatedSystemHeaderLine.COA;
					}
				});
				return copiedLines;
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to find accounts for " + (normalName ?? "Id " + id), ex);
			}

		}
	}
}
