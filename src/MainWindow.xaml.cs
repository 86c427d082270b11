/*
 * Main window of an editor for a set of 32 Modbus rules plus general serial settings, with new,
 * load and save of .lmp files and a PDF addressing report. A single Configuration object holds
 * every setting. The control handlers write edits into it, and its Changed event rebuilds the
 * AddressTable, recomputes input and output buffer use against a 244-byte limit, and stars the
 * title. UpdateUI copies values back into the controls for the rule picked by _currentRule. The
 * report saves the file first, then writes a title page, per-slave mapping pages, a rule page and
 * a settings page into a PDF beside the .lmp file.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace LMPWizard
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Serves both as the default file name and as the marker for a configuration never saved;
		/// Save, NewFile and OnWindowClosing compare _fileName with it to decide whether a path
		/// must be asked for.
		/// </summary>
		private const string UNTITLED = "Configuração 1.lmp";
		private const string PRODUCT_NAME = "LMP Wizard";

		/// <summary>
		/// The instance created here is replaced by NewFile during construction, so only the
		/// instance made there, or one later loaded into, carries the Changed subscription.
		/// </summary>
		private Configuration _config = new Configuration();
		/// <summary>
		/// Derived from _config and rebuilt whole after each change rather than updated in place.
		/// AnalyseBuffers reads its Rules array, 0-based, so entry r belongs to rule r+1.
		/// </summary>
		private AddressTable _addressTable;
		private string _fileName = UNTITLED;
		/// <summary>
		/// 1-based rule shown in the rule tab, kept in 1..32 by the plus/minus buttons and the rule
		/// number box. Configuration getters and setters take this 1-based number.
		/// </summary>
		private int _currentRule = 1;

		public MainWindow()
		{
			// Built before the controls exist, but NewFile then replaces both _config and this
			// table, so these first objects are short-lived.
			_addressTable = new AddressTable(_config);
            InitializeComponent();
			NewFile();
		}

		/// <summary>
		/// Returns the chosen path, or null when the dialog is dismissed; callers treat null as a
		/// cancel. The dialog opens on the current _fileName.
		/// </summary>
		private string AskFileName() 
		{
			string fName = null;
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "Arquivos LMP (*.lmp)|*.lmp";
			dlg.FileName = _fileName;

			if (dlg.ShowDialog() == true)
				fName = dlg.FileName;

			return fName;
		}

		/// <summary>
		/// Offers to save pending changes, then replaces the configuration with a fresh one and
		/// resets the rule view. Any cancel, whether of the prompt or of the save dialog, returns
		/// before anything is reset.
		/// </summary>
		private void NewFile()
		{
			if (_config.ConfigChanged)
			{
				MessageBoxResult res = MessageBox.Show(
					"Gravar mudanças em "
					+ Path.GetFileNameWithoutExtension(_fileName) + "?",
					PRODUCT_NAME,
					MessageBoxButton.YesNoCancel,
					MessageBoxImage.Question,
					MessageBoxResult.OK);

				if (res == MessageBoxResult.Yes)
				{
					// An untitled configuration needs a path first; if the dialog is cancelled,
					// _fileName is put back to the sentinel so later saves still ask, and the old
					// configuration stays.
					if (_fileName == UNTITLED)
						_fileName = AskFileName();

					if (_fileName != null)
						_config.Save(_fileName);
					else
					{
						_fileName = UNTITLED;
						return;
					}
				}
				else if (res == MessageBoxResult.Cancel)
				{
					return;
				}
			}

			// Reached on No as well, which discards the changes.
			_config = new Configuration();

			_currentRule = 1;
			ruleTab.SelectedIndex = 0;
			// UpdateUI runs before the Changed subscription at the end, so any Changed the new
			// configuration raises while the controls are filled reaches no handler here; the
			// table and buffer view are rebuilt explicitly just below instead.
			UpdateUI();

			_addressTable = new AddressTable(_config);
			AnalyseBuffers();

			// Even when the old configuration was just saved under a real name, the new one always
			// starts untitled.
			_fileName = UNTITLED;
			Title = Path.GetFileNameWithoutExtension(_fileName) + " - " + PRODUCT_NAME;

			// Load reuses this same object, so this subscription carries over to loaded files.
			_config.Changed += OnConfigurationChanged;
		}

		/// <summary>
		/// Fills the 32 rule rows with each rule's direction and address span and marks overflowing
		/// rules red, then shows how full the input and output buffers are. Byte counts come from
		/// _config; the address text comes from _addressTable, so the table must be current first.
		/// </summary>
		private void AnalyseBuffers()
		{
			int nbIn = 0;
			int nbOut = 0;

			// Row r belongs to rule r+1; column 0 is the rule label, column 1 its description.
			TextBlock[,] texts = new TextBlock[32, 2];
			texts[0,0] = r01; texts[1,0] = r02; texts[2,0] = r03; texts[3,0] = r04; 
			texts[4,0] = r05; texts[5,0] = r06; texts[6,0] = r07; texts[7,0] = r08; 
			texts[8,0] = r09; texts[9,0] = r10; texts[10,0] = r11; texts[11,0] = r12;
			texts[12,0] = r13; texts[13,0] = r14; texts[14,0] = r15; texts[15,0] = r16;
			texts[16,0] = r17; texts[17,0] = r18; texts[18,0] = r19; texts[19,0] = r20;
			texts[20,0] = r21; texts[21,0] = r22; texts[22,0] = r23; texts[23,0] = r24;
			texts[24,0] = r25; texts[25,0] = r26; texts[26,0] = r27; texts[27,0] = r28;
			texts[28,0] = r29; texts[29,0] = r30; texts[30,0] = r31; texts[31,0] = r32;

			texts[0,1] = r01desc; texts[1,1] = r02desc; texts[2,1] = r03desc;
			texts[3,1] = r04desc; texts[4,1] = r05desc; texts[5,1] = r06desc;
			texts[6,1] = r07desc; texts[7,1] = r08desc; texts[8,1] = r09desc;
			texts[9,1] = r10desc; texts[10,1] = r11desc; texts[11,1] = r12desc;
			texts[12,1] = r13desc; texts[13,1] = r14desc; texts[14,1] = r15desc;
			texts[15,1] = r16desc; texts[16,1] = r17desc; texts[17,1] = r18desc;
			texts[18,1] = r19desc; texts[19,1] = r20desc; texts[20,1] = r21desc;
			texts[21,1] = r22desc; texts[22,1] = r23desc; texts[23,1] = r24desc;
			texts[24,1] = r25desc; texts[25,1] = r26desc; texts[26,1] = r27desc;
			texts[27,1] = r28desc; texts[28,1] = r29desc; texts[29,1] = r30desc;
			texts[30,1] = r31desc; texts[31,1] = r32desc;

			// Reserved areas: 42 input bytes when DeviceDiagnostics is 0 and 16 output bytes when
			// ControlRegister is 0. BuildInfoPage prints the same sizes as address ranges.
			if (_config.DeviceDiagnostics == 0)
				nbIn += 42;

			if (_config.ControlRegister == 0)
				nbOut += 16;

			// Every row is reset first, so a rule that stopped overflowing loses its red colour.
			for (int i = 0; i < 32; i++)
			{
				texts[i, 0].Foreground = Brushes.Black;
				texts[i, 1].Text = "-";
				texts[i, 1].Foreground = Brushes.Black;
			}

			for (int r = 0; r < 32; r++)
			{
				// The stored function code is cast directly to ModbusFunction.
				ModbusFunction func = (ModbusFunction)_config.GetModbusFunctionCode(r+1);
				ushort N = _config.GetNumberOfVariables(r+1);

				bool enIn = true;
				int nb = 0;

				switch (func)
				{
					case ModbusFunction.None:
						// An unused rule adds nothing to either total and keeps its "-"
						// description.
						continue;
					case ModbusFunction.ReadCoils:
					case ModbusFunction.ReadDiscreteInputs:
						// Bits packed eight per byte, rounded up: N=20 gives 19/8=2, plus 1, so 3
						// bytes; N=8 gives 1 byte. N=0 also gives 1, since -1/8 truncates to 0.
						nb = (N-1)/8 + 1;
						nbIn += nb;
						break;
					case ModbusFunction.ReadHoldingRegisters:
					case ModbusFunction.ReadInputRegisters:
						// Two bytes per register: 10 registers take 20 bytes.
						nb = N * 2;
						nbIn += nb;
						break;
					case ModbusFunction.WriteMultipleCoils:
						nb = (N-1)/8 + 1;
						nbOut += nb;
						enIn = false;
						break;
					case ModbusFunction.WriteMultipleRegisters:
						nb = N * 2;
						nbOut += nb;
						enIn = false;
						break;
					case ModbusFunction.WriteSingleCoil:
					case ModbusFunction.WriteSingleRegister:
						// A single write takes 2 bytes whatever N is.
						nb = 2;
						nbOut += nb;
						enIn = false;
						break;
				}

				// Only rules with an entry in the address table get a description; the byte totals
				// above count every rule with a function code.
				if (_addressTable.Rules[r] != null)
				{
					texts[r, 1].Text = _addressTable.Rules[r].Direction
						+ ", " + _addressTable.Rules[r].StartAddr + " - " + _addressTable.Rules[r].EndAddr
						+ ", " + (_addressTable.Rules[r].EndAddr-_addressTable.Rules[r].StartAddr+1) + " bytes";

					// Totals are running sums, so the check sees all rules up to this one; once a
					// direction overflows, each later rule of that direction is red too. Example:
					// diagnostics on (42) plus rule 1 reading 100 registers (200) gives 242, which
					// fits; rule 2 reading 2 more registers gives 246 and turns red.
					if (nbIn > 244)
					{
						if (enIn)
						{
							texts[r, 0].Foreground = Brushes.Red;
							texts[r, 1].Foreground = Brushes.Red;
							texts[r, 1].Text = "Overflow no buffer de entrada";
						}
					}

					if (nbOut > 244 && !enIn)
					{
						texts[r, 0].Foreground = Brushes.Red;
						texts[r, 1].Foreground = Brushes.Red;
						texts[r, 1].Text = "Overflow no buffer de saída";
					}
				}
			}

			// Indicators are clamped to 244, so an overflow shows as full with 0 bytes left in red
			// rather than a negative count.
			inBufIndicator.Value = nbIn > 244 ? 244 : nbIn;
			outBufIndicator.Value = nbOut > 244 ? 244 : nbOut;
			int inLeft = 244 - (int)inBufIndicator.Value;
			int outLeft = 244 - (int)outBufIndicator.Value;
			inBufLeft.Text = inLeft.ToString() + " bytes restantes";
			outBufLeft.Text = outLeft.ToString() + " bytes restantes";
			inBufLeft.Foreground = (inLeft == 0) ? Brushes.Red : Brushes.Black;
			outBufLeft.Foreground = (outLeft == 0) ? Brushes.Red : Brushes.Black;
		}

		/// <summary>
		/// Copies general settings, the current rule's fields and the buffer addresses from _config
		/// into the controls; it does not touch the buffer view, which AnalyseBuffers handles.
		/// </summary>
		private void UpdateUI()
		{
			ruleNumber.Text = _currentRule.ToString();
			PopulateGeneralParameters();
			PopulateRuleParameters(_currentRule);
			PopulateStartAddresses();
		}

		private void PopulateGeneralParameters()
		{
			modbusBaudRate.SelectedIndex = _config.ModbusBaudRate;
			modbusParity.SelectedIndex = _config.ModbusParity;
			modbusScanTime.Text = _config.ModbusScanTime.ToString();
			modbusResponseTimeout.Text = _config.ModbusResponseTimeout.ToString();
			modbusRetries.Text = _config.ModbusRetries.ToString();
			modbusInterframeSilence.SelectedIndex = _config.ModbusInterframeSilence;
			deviceDiagnostics.SelectedIndex = _config.DeviceDiagnostics;
			controlRegister.SelectedIndex = _config.ControlRegister;
		}

		/// <summary>
		/// Every field is read from _config first and then written into the control of the same
		/// name, reached through this. because the locals hide those fields.
		/// </summary>
		private void PopulateRuleParameters(int ruleNumber)
		{
			byte modbusFunctionCode = _config.GetModbusFunctionCode(ruleNumber);
			byte modbusSlaveAddress = _config.GetModbusSlaveAddress(ruleNumber);
			ushort data_start = _config.GetStartAddress(ruleNumber);
			ushort data_count = _config.GetNumberOfVariables(ruleNumber);
			byte byteSwap = _config.GetByteSwap(ruleNumber);
			byte writeTrigger = _config.GetWriteTrigger(ruleNumber);
			byte enabled = _config.GetEnabled(ruleNumber);

			// The stored function code is the combo box index, and AnalyseBuffers casts that same
			// byte to ModbusFunction, so the item order in the combo box must match the enum
			// values.
			this.modbusFunctionCode.SelectedIndex = modbusFunctionCode;
			this.modbusSlaveAddress.Text = modbusSlaveAddress.ToString();
			this.startAddress.Text = data_start.ToString();
			this.numberOfVariables.Text = data_count.ToString();
			this.byteSwap.SelectedIndex = byteSwap;
			this.writeTrigger.SelectedIndex = writeTrigger;
			this.enabled.SelectedIndex = enabled;
		}

		private void PopulateStartAddresses()
		{
			inBufAddr.Text = _config.InBufAddr.ToString();
			outBufAddr.Text = _config.OutBufAddr.ToString();
		}

		/// <summary>
		/// Returns false only when the file is untitled and the user cancels the dialog. Setting
		/// the title without "*" clears the unsaved marker that OnConfigurationChanged adds.
		/// </summary>
		private bool Save()
		{
			if (_fileName == UNTITLED)
				return SaveAs();
			else
				_config.Save(_fileName);

			Title = Path.GetFileNameWithoutExtension(_fileName) + " - " + PRODUCT_NAME;
			return true;
		}

		/// <summary>
		/// On success the new path becomes the current file name, so later Save calls write there
		/// without asking.
		/// </summary>
		private bool SaveAs()
		{
			string fname = AskFileName();

			if (fname != null)
			{
				_fileName = fname; 
				_config.Save(_fileName);
				Title = Path.GetFileNameWithoutExtension(_fileName) + " - " + PRODUCT_NAME;
				return true;
			}

			return false;
		}

		/// <summary>
		/// The logo is a 210 by 150 point box centred on the page (x = width/2 - 105, y = height/2
		/// - 75); the two text lines are full-width bands 100 and 150 points below the centre.
		/// </summary>
		private void BuildTitlePage(PdfDocument doc)
		{
			PdfPage page = doc.AddPage();

			XImage imgLogo = XImage.FromStream(LMPWizard.Properties.Resources.Logo);
            XGraphics gfx = XGraphics.FromPdfPage(page);
			gfx.DrawImage(imgLogo, new XRect(page.Width.Point/2 - 105, page.Height.Point/2 - 75, 210, 150));
			gfx.DrawString("Relatório de endereçamento do LMP-100", new XFont("Arial", 20, XFontStyle.Bold),
						   XBrushes.Black, new XRect(0, page.Height.Point/2 + 100, page.Width.Point, 50), XStringFormats.Center);
			gfx.DrawString("Configuração:      " +
						   Path.GetFileNameWithoutExtension(_fileName), new XFont("Arial", 20, XFontStyle.Bold),
						   XBrushes.Black, new XRect(0, page.Height.Point/2 + 150, page.Width.Point, 50), XStringFormats.Center);
		}

		/// <summary>
		/// For each slave, lists every variable as a table row: Modbus address, the Profibus read
		/// and write locations, and notes. A new page opens every 40 rows, each starting with a
		/// header row. Conflicts and unallocated rules are drawn in red.
		/// </summary>
		private void BuildMappingPages(AddressTable table, PdfDocument doc)
		{
			foreach (KeyValuePair<byte, ModbusSlave> item in table.Slaves)
			{
				byte modbusId = item.Key;
				ModbusSlave slave = item.Value;
				int modCount = 0;
				List<uint> addrs = new List<uint>();

				// Keys are gathered group by group: coils, discrete inputs, input registers,
				// holding registers. modCount counts variables rather than addresses, since one
				// address may hold several.
				foreach (KeyValuePair<UInt32, List<Coil>> addrVar in slave.Coils)
				{
					modCount += addrVar.Value.Count;
					addrs.Add(addrVar.Key);
				}

				foreach (KeyValuePair<UInt32, List<DiscreteInput>> addrVar in slave.DiscreteInputs)
				{
					modCount += addrVar.Value.Count;
					addrs.Add(addrVar.Key);
				}

				foreach (KeyValuePair<UInt32, List<InputRegister>> addrVar in slave.InputRegisters)
				{
					modCount += addrVar.Value.Count;
					addrs.Add(addrVar.Key);
				}

				foreach (KeyValuePair<UInt32, List<HoldingRegister>> addrVar in slave.HoldingRegisters)
				{
					modCount += addrVar.Value.Count;
					addrs.Add(addrVar.Key);
				}

				PdfPage currentPage = null;
				XGraphics gfx = null;
				XFont headerFont = null;

				double x = 0;
				double yPos = 0;
				int idx = 0;
				double itemH = 20;

				// Positioned on the first key. After the last variable the enumerator moves past
				// the end, but c reaches modCount then, so Current is not read again.
				var addrEnum = addrs.GetEnumerator();
				addrEnum.MoveNext();

				// b counts every drawn row, headers included, and c only data rows. A slave with
				// no variables gets no page, because the condition fails before the first row.
				for (int c = 0, b = 0; c < modCount; b++)
				{
					double height = itemH;
					UInt32 addr = 0;
					double width = 20;
					bool needHeader = false;

					// Every 40th row opens a page whose first row is the header, so a page holds
					// 39 data rows and ends at 32 + 40 * 20 = 832 points.
					if (b % 40 == 0)
					{
						needHeader = true;
						currentPage = doc.AddPage();
						gfx = XGraphics.FromPdfPage(currentPage);
						headerFont = new XFont("Arial", 10, XFontStyle.Bold);
						gfx.DrawString("Modbus Slave ID = " + modbusId, headerFont,
									   XBrushes.Black, new XRect(
									   22.5, 10, currentPage.Width.Point - 22.5,
									   25),
									   XStringFormats.Center);
						yPos = 32;
					}

					Coil coil = null;
					DiscreteInput dinput = null;
					InputRegister iregs = null;
					HoldingRegister hregs = null;

					// Columns: Modbus address 70 points from x = 22.5, Profibus read 85, Profibus
					// write 85, notes 310.
					for (int i = 0; i < 4; i++)
					{
						switch (i)
						{
							case 0:
							   x = 22.5;
							   width = 70;
							   break;
							case 1:
							   // The header merges the two Profibus columns into one 170-point
							   // cell.
							   width = needHeader ? 170 : 85;
							   break;
							case 2:
							   // continue also skips the x += width at the end of the loop, so the
							   // notes column starts at 22.5 + 70 + 170 = 262.5 in the header, the
							   // same as 22.5 + 70 + 85 + 85 in data rows.
							   if (needHeader)
								   continue;
							   else
								   width = 85;
							   break;
							case 3:
							   width = 310;
							   break;
						}

						var box = new XRect(x, yPos, width, height);
                        gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
						XFont header = new XFont("Arial", 8, XFontStyle.Bold);
						XFont normal = new XFont("Arial", 8);

						// The variable for a data row is picked once, in column 0; the four
						// references are declared outside the column loop, so columns 1 to 3 reuse
						// it.
						if (i == 0 && !needHeader)
						{
							coil = null;
							dinput = null;
							iregs = null;
							hregs = null;

							addr = addrEnum.Current;

							// The address range selects the group: under 100000 coils, 100000 to
							// 299999 discrete inputs, 300000 to 399999 input registers, 400000 and
							// up holding registers. This matches the order in which the keys were
							// gathered.
							if (addr < 100000)
							{
								List<Coil> coils = slave.Coils[addr];
								coil = coils[idx];

								// idx walks the list at the current address and moves to the next
								// key once the list is used up, so variables sharing an address
								// take consecutive rows with the same address.
								idx++;

								if (idx == coils.Count)
								{
									addrEnum.MoveNext();
									idx = 0;
								}
							}
							else if (addr >= 100000 && addr < 300000)
							{
								List<DiscreteInput> discreteInputs = slave.DiscreteInputs[addr];
								dinput = discreteInputs[idx];

								idx++;

								if (idx == discreteInputs.Count)
								{
									addrEnum.MoveNext();
									idx = 0;
								}
							}
							else if (addr >= 300000 && addr < 400000)
							{
								List<InputRegister> inputRegisters = slave.InputRegisters[addr];
								iregs = inputRegisters[idx];

								idx++;

								if (idx == inputRegisters.Count)
								{
									addrEnum.MoveNext();
									idx = 0;
								}
							}
							else if (addr >= 400000)
							{
								List<HoldingRegister> holdingRegisters = slave.HoldingRegisters[addr];
								hregs = holdingRegisters[idx];

								idx++;

								if (idx == holdingRegisters.Count)
								{
									addrEnum.MoveNext();
									idx = 0;
								}
							}
						}

						bool readConflict = false, writeConflict = false;
						bool conflict = false;

						// The header row has no address, so it skips the conflict checks.
						if (!needHeader)
						{
							readConflict = slave.HasReadConflict(addr);
							writeConflict = slave.HasWriteConflict(addr);
							conflict = readConflict || writeConflict;
						}

						string txt1 = "";
						string txt2 = "";

						bool readOverflow = false;
						bool writeOverflow = false;

						// Coils and holding registers carry a read rule in Rule[0] and a write
						// rule in Rule[1], either possibly null; discrete inputs and input
						// registers have a single read rule. Overflow means the rule did not get
						// buffer space.
						if (coil != null)
						{
							txt1 = coil.Read;
							txt2 = coil.Write;

							if (coil.Rule[0] != null)
								readOverflow = !coil.Rule[0].Allocated;

							if (coil.Rule[1] != null)
								writeOverflow = !coil.Rule[1].Allocated;
						}
						else if (dinput != null)
						{
							txt1 = dinput.Read;
							readOverflow = !dinput.Rule.Allocated;
						}
						else if (iregs != null)
						{
							txt1 = iregs.Read;
							readOverflow = !iregs.Rule.Allocated;
						}
						else if (hregs != null)
						{
							txt1 = hregs.Read;
							txt2 = hregs.Write;

							if (hregs.Rule[0] != null)
								readOverflow = !hregs.Rule[0].Allocated;

							if (hregs.Rule[1] != null)
								writeOverflow = !hregs.Rule[1].Allocated;
						}

						switch (i)
						{
							case 0:
								if (needHeader)
									gfx.DrawString("End. Modbus", header, XBrushes.Black, box, XStringFormats.Center);
								else
								{
									// The address turns red for any conflict or overflow; the read
									// and write cells below turn red only for their own direction.
									gfx.DrawString(addr.ToString(), normal, (conflict || readOverflow || writeOverflow) ? XBrushes.Red : XBrushes.Black,
												   box, XStringFormats.Center);
								}
								break;
							case 1:
								if (needHeader)
									gfx.DrawString("End. Profibus", header, XBrushes.Black, box, XStringFormats.Center);
								else
									gfx.DrawString(txt1, normal, (readConflict || readOverflow) ? XBrushes.Red : XBrushes.Black,
												   box, XStringFormats.Center);
								break;
							case 2:
								// Only data rows get here, because the header row continued out of
								// column 2 earlier.
								gfx.DrawString(txt2, normal, (writeConflict || writeOverflow) ? XBrushes.Red : XBrushes.Black,
											   box, XStringFormats.Center);
								break;
							case 3:
								if (needHeader)
									gfx.DrawString("Observações", header, XBrushes.Black, box, XStringFormats.Center);
								else
								{
									// Notes are joined with ", ", e.g. "conflito, saída
									// desabilitada". A missing read or write rule counts as
									// enabled, so it adds no note.
									string note = "";
									bool enRead = true, enWrite = true, allocRead = true, allocWrite = true;

									Rule inRule = null;
									Rule outRule = null;

									if (coil != null)
									{
										inRule = coil.Rule[0];
										outRule = coil.Rule[1];
									}
									else if (dinput != null)
									{
										inRule = dinput.Rule;
									}
									else if (iregs != null)
									{
										inRule = iregs.Rule;
									}
									else if (hregs != null)
									{
										inRule = hregs.Rule[0];
										outRule = hregs.Rule[1];
									}

									if (inRule != null)
									{
										enRead = inRule.Enabled;
										allocRead = inRule.Allocated;
									}

									if (outRule != null)
									{
										enWrite = outRule.Enabled;
										allocWrite = outRule.Allocated;
									}

									if (conflict)
										note += "conflito";

									if (!enRead)
									{
										if (note != "")
											note += ", ";

										note += "entrada desabilitada";
									}

									if (!enWrite)
									{
										if (note != "")
											note += ", ";

										note += "saída desabilitada";
									}

									gfx.DrawString(note, normal, XBrushes.Black, box, XStringFormats.Center);
								}
								break;
						}

						x += width;
					} // i

					yPos += height;

					// Header rows do not count toward modCount.
					if (!needHeader)
						c++;
				} // b
			} // item
		}

		/// <summary>
		/// One page listing each rule that has an address-table entry: number, direction, start and
		/// end address, byte count, enabled, and overflow. Rows for rules without buffer space are
		/// red.
		/// </summary>
		private void BuildRulePage(AddressTable table, PdfDocument doc)
		{
			PdfPage page = doc.AddPage();
			XGraphics gfx = XGraphics.FromPdfPage(page);
			gfx.DrawString("Regras", new XFont("Arial", 10, XFontStyle.Bold), XBrushes.Black,
					       new XRect(22.5, 10, page.Width.Point - 22.5, 25),
						   XStringFormats.Center);

			double x = 22.5;
			double y = 32;
			XFont headerFont = new XFont("Arial", 8, XFontStyle.Bold);
			XFont normalFont = new XFont("Arial", 8);
			// The widths sum to 550 points, so the table spans x = 22.5 to 572.5.
			double[] widths = new double[] { 70, 130, 70, 70, 70, 70, 70 };
			double height = 20;

			// x += widths[i] runs before i++, so x moves by the width of the column just drawn.
			for (int i = 0; i < 7; x += widths[i], i++)
			{
				var box = new XRect(x, y, widths[i], height);
				gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

				switch (i)
				{
					case 0:
						gfx.DrawString("Regra", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 1:
						gfx.DrawString("Direção", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 2:
						gfx.DrawString("End. Inicial", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 3:
						gfx.DrawString("End. Final", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 4:
						gfx.DrawString("Bytes", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 5:
						gfx.DrawString("Habilitada", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
					case 6:
						gfx.DrawString("Overflow", headerFont, XBrushes.Black, box, XStringFormats.Center);
						break;
				}
			}

			y += height;

			for (int r = 0; r < 32; r++)
			{
				Rule rule = table.Rules[r];

				if (rule != null)
				{
					x = 22.5;

					for (int i = 0; i < 7; x += widths[i], i++)
					{
						var box = new XRect(x, y, widths[i], height);
						gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

						// Overflow means no buffer space was allocated; the whole row is red then.
						bool overflow = !rule.Allocated;
						XBrush brush = overflow ? XBrushes.Red : XBrushes.Black;

						switch (i)
						{
							case 0:
								gfx.DrawString(rule.ToString(), normalFont, brush, box, XStringFormats.Center);
								break;
							case 1:
								gfx.DrawString(rule.Direction, normalFont, brush, box, XStringFormats.Center);
								break;
							case 2:
								gfx.DrawString(rule.StartAddr.ToString(), normalFont, brush, box, XStringFormats.Center);
								break;
							case 3:
								gfx.DrawString(rule.EndAddr.ToString(), normalFont, brush, box, XStringFormats.Center);
								break;
							case 4:
								// Inclusive count: start 10 and end 29 give 20 bytes.
								gfx.DrawString((rule.EndAddr - rule.StartAddr + 1).ToString(), normalFont, brush, box,
											   XStringFormats.Center);
								break;
							case 5:
								string txt = rule.Enabled ? "Sim" : "Não";
								gfx.DrawString(txt, normalFont, brush, box, XStringFormats.Center);
								break;
							case 6:
								string txt2 = overflow ? "Sim" : "Não";
								gfx.DrawString(txt2, normalFont, brush, box, XStringFormats.Center);
								break;
						}
					}

					y += height;
				}
			}
		}

		/// <summary>
		/// Two-column page of general settings: labels in a 150-point column at x = 160 and values
		/// in the next, one row each 20 points down. Settings stored as combo box indexes are
		/// turned back into text.
		/// </summary>
		private void BuildInfoPage(PdfDocument doc)
		{
			PdfPage page = doc.AddPage();
			XGraphics gfx = XGraphics.FromPdfPage(page);
			gfx.DrawString("Informações Adicionais", new XFont("Arial", 10, XFontStyle.Bold), XBrushes.Black,
					       new XRect(22.5, 10, page.Width.Point - 22.5, 25),
						   XStringFormats.Center);

			double x = 160;
			double y = 32;
			XFont font = new XFont("Arial", 8);
			double colW = 150, rowDelta = 20, rowH = 20;
			XRect box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus baud rate", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			string txt;

			// Baud rate index 0 to 7 maps to 1200 to 115200 bps; any other index leaves the cell
			// empty, as in the switches below.
			switch (_config.ModbusBaudRate)
			{
				case 0:
					txt = "1200 bps";
					break;
				case 1:
					txt = "2400 bps";
					break;
				case 2:
					txt = "4800 bps";
					break;
				case 3:
					txt = "9600 bps";
					break;
				case 4:
					txt = "19200 bps";
					break;
				case 5:
					txt = "38400 bps";
					break;
				case 6:
					txt = "57600 bps";
					break;
				case 7:
					txt = "115200 bps";
					break;
				default:
					txt = "";
					break;
			}

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus parity", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

			switch (_config.ModbusParity)
			{
				case 0:
					txt = "Even";
					break;
				case 1:
					txt = "Odd";
					break;
				case 2:
					txt = "None with 1 stop bit";
					break;
				case 3:
					txt = "None with 2 stop bits";
					break;
				default:
					txt = "";
					break;
			}

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus scan time", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			txt = _config.ModbusScanTime.ToString();
			gfx.DrawString(txt + " ms", font, XBrushes.Black, box, XStringFormats.Center);
			
			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus response timeout", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			txt = _config.ModbusResponseTimeout.ToString();
			gfx.DrawString(txt + " ms", font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus retries", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			txt = _config.ModbusRetries.ToString();
			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Modbus interframe silence", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

			switch (_config.ModbusInterframeSilence)
			{
				case 0:
					txt = "0 ms";
					break;
				case 1:
					txt = "10 ms";
					break;
				case 2:
					txt = "100 ms";
					break;
				case 3:
					txt = "500 ms";
					break;
				case 4:
					txt = "1000 ms";
					break;
				default:
					txt = "";
					break;
			}

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Device diagnostics", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

			switch (_config.DeviceDiagnostics)
			{
				case 0:
					txt = "Profibus input";
					break;
				case 1:
					txt = "Profibus extended diagnostics";
					break;
				case 2:
					txt = "No diagnostics";
					break;
				default:
					txt = "";
					break;
			}

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Endereço dos dados de diagnóstico", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

			// With diagnostics at index 0, the 42 reserved input bytes start at InBufAddr:
			// InBufAddr 0 gives "I[0...41]".
			if (_config.DeviceDiagnostics == 0)
				txt = string.Format("I[{0}...{1}]", _config.InBufAddr,
									_config.InBufAddr + 42 - 1);
			else
				txt = "-";

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);
			gfx.DrawString("Endereço do registrador de controle", font, XBrushes.Black, box, XStringFormats.Center);

			x += colW;
			box = new XRect(x, y, colW, rowH);
			gfx.DrawRectangle(new XPen(XColors.Black, 0.1), box);

			// With the control register at index 0, the 16 reserved output bytes start at
			// OutBufAddr: OutBufAddr 0 gives "O[0...15]".
			if (_config.ControlRegister == 0)
				txt = string.Format("O[{0}...{1}]", _config.OutBufAddr,
									_config.OutBufAddr + 16 - 1);
			else
				txt = "-";

			gfx.DrawString(txt, font, XBrushes.Black, box, XStringFormats.Center);

			x = 160;
			y += rowDelta;
		}

		private void OnMenuItemExitClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}
	
		private void OnMenuItemNewClicked(object sender, RoutedEventArgs e)
		{
			NewFile();
		}
		
		private void OnMenuItemSaveClicked(object sender, RoutedEventArgs e)
		{
			Save();
		}
		    
		private void OnMenuItemSaveAsClicked(object sender, RoutedEventArgs e)
		{
			SaveAs();
		}
	
		/// <summary>
		/// Loads into the existing Configuration object, which keeps the Changed subscription made
		/// in NewFile. The title is set last, without "*", so it reads as saved even if a change
		/// handler starred it during loading.
		/// </summary>
		private void OnMenuItemLoadClicked(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Arquivos LMP (*.lmp)|*.lmp";

			if (dlg.ShowDialog() == true)
			{
				_config.Load(dlg.FileName);
				ruleTab.SelectedIndex = 0;
				_currentRule = 1;
				UpdateUI();
				_addressTable = new AddressTable(_config);
				AnalyseBuffers();
				_fileName = dlg.FileName;
				Title = Path.GetFileNameWithoutExtension(_fileName) + " - " + PRODUCT_NAME;
			}
		}
		
		/// <summary>
		/// Saves first, asking for a name if untitled, then writes the four page kinds to a PDF
		/// named after the configuration.
		/// </summary>
		private void OnMenuItemPDFReportClicked(object sender, RoutedEventArgs e)
		{
			// Built before saving, from the same configuration that is about to be saved.
			AddressTable table = new AddressTable(_config);
			PdfDocument doc = new PdfDocument();

			// Cancelling the save dialog cancels the report.
			if (!Save())
				return;

			BuildTitlePage(doc);
			BuildMappingPages(table, doc);
			BuildRulePage(table, doc);
			BuildInfoPage(doc);
            
			// Same folder and base name with a .pdf extension: a configuration saved as Plant.lmp
			// yields Plant.pdf beside it.
			string filename = Path.GetDirectoryName(_fileName) + Path.DirectorySeparatorChar
										  + Path.GetFileNameWithoutExtension(_fileName);
			filename += ".pdf";

			if (Path.GetFileName(filename) != UNTITLED)
			{
				try
				{
					// A save failure is shown as a message box; the document is disposed either
					// way.
					doc.Save(filename);
					MessageBox.Show("Relatório armazenado em " + filename,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
				finally
				{
					doc.Dispose();
				}
			}
		}
		
		private void OnMenuItemAboutClick(object sender, RoutedEventArgs e)
		{
			AboutBox aboutBox = new AboutBox(this);
			aboutBox.ShowDialog();
		}
		
		private void OnRuleNumberMinusClicked(object sender, RoutedEventArgs e)
		{
			// Navigation stops at rule 1 and rule 32 without a message.
			if (_currentRule > 1)
			{
				_currentRule--;
				ruleNumber.Text = _currentRule.ToString();
				UpdateUI();
			}
		}
		
		private void OnRuleNumberPlusClicked(object sender, RoutedEventArgs e)
		{
			if (_currentRule < 32)
			{
				_currentRule++;
				ruleNumber.Text = _currentRule.ToString();
				UpdateUI();
			}
		}
			
		private void OnDeviceDiagnosticsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selection handlers store the combo box index as a byte, the same value that UpdateUI
			// and BuildInfoPage read back as an index.
			_config.DeviceDiagnostics = (byte)deviceDiagnostics.SelectedIndex;
		}
	
		private void OnModbusBaudRateSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.ModbusBaudRate = (byte)modbusBaudRate.SelectedIndex;
		}

		private void OnModbusParitySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.ModbusParity = (byte)modbusParity.SelectedIndex;
		}
		
		private void OnModbusFunctionCodeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.SetModbusFunctionCode(_currentRule, (byte)modbusFunctionCode.SelectedIndex);
		}
		
		private void OnModbusInterframeSilenceSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.ModbusInterframeSilence = (byte)modbusInterframeSilence.SelectedIndex;
		}
		
		private void OnByteSwapSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.SetByteSwap(_currentRule, (byte)byteSwap.SelectedIndex);
		}
		
		private void OnControlRegisterSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.ControlRegister = (byte)controlRegister.SelectedIndex;
		}
		
		private void OnWriteTriggerSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.SetWriteTrigger(_currentRule, (byte)writeTrigger.SelectedIndex);
		}
		
		private void OnEnabledSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_config.SetEnabled(_currentRule, (byte)enabled.SelectedIndex);
		}
		
		/// <summary>
		/// Commits the typed start address for the current rule. Text that is not a number from 0
		/// to 65535 fails the parse and shows this range message; a parsed value refused by the
		/// setter through ApplicationException shows that exception's message. Either way the box
		/// is reset to the stored value. The other LostFocus handlers follow the same pattern.
		/// </summary>
		private void OnStartAddressLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			ushort lastValue = _config.GetStartAddress(_currentRule);

			ushort tmp;
			bool ret = UInt16.TryParse(startAddress.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.SetStartAddress(_currentRule, tmp);
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [1 .. 65535].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				startAddress.Text = lastValue.ToString();
		}
		
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Enter raises LostFocus on the text box so its LostFocus handler commits the value
			// without moving focus.
			if (e.Key == Key.Return)
			{
				var tb = sender as TextBox;
    			tb.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
			}
		}
		
		private void OnModbusScanTimeLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			ushort lastValue = _config.ModbusScanTime;

			ushort tmp;
			// "70000" fails here, above the ushort maximum of 65535; "61000" parses and is left to
			// the setter.
			bool ret = UInt16.TryParse(modbusScanTime.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.ModbusScanTime = tmp;
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [0 .. 60000].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				modbusScanTime.Text = lastValue.ToString();
		}
			
		private void OnModbusResponseTimeoutLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			ushort lastValue = _config.ModbusResponseTimeout;

			ushort tmp;
			bool ret = UInt16.TryParse(modbusResponseTimeout.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.ModbusResponseTimeout = tmp;
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [10 .. 60000].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				modbusResponseTimeout.Text = lastValue.ToString();
		}
			
		private void OnModbusRetriesLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			byte lastValue = _config.ModbusRetries;

			byte tmp;
			// Byte parsing fails on anything above 255, such as "300"; smaller values go to the
			// setter.
			bool ret = Byte.TryParse(modbusRetries.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.ModbusRetries = tmp;
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [0 .. 5].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				modbusRetries.Text = lastValue.ToString();
		}
			
		private void OnModbusSlaveAddressLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			byte lastValue = _config.GetModbusSlaveAddress(_currentRule);

			byte tmp;
			// Also a byte parse, so values up to 255 reach SetModbusSlaveAddress.
			bool ret = Byte.TryParse(modbusSlaveAddress.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.SetModbusSlaveAddress(_currentRule, tmp);
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [1 .. 247].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				modbusSlaveAddress.Text = lastValue.ToString();
		}
			
		private void OnNumberOfVariablesLostFocus(object sender, RoutedEventArgs e)
		{
			bool success = true;
			ushort lastValue = _config.GetNumberOfVariables(_currentRule);

			ushort tmp;
			bool ret = UInt16.TryParse(numberOfVariables.Text, out tmp);

			if (ret == true)
			{
				try
				{
					_config.SetNumberOfVariables(_currentRule, tmp);
				}
				catch (ApplicationException ex)
				{
					success = false;
					
					MessageBox.Show(ex.Message,
									PRODUCT_NAME,
						    		MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				success = false;
				
				MessageBox.Show("Valor não está na faixa [1 .. 1952].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
			}
			
			if (!success)
				numberOfVariables.Text = lastValue.ToString();
		}
			
		/// <summary>
		/// Any text that parses as an int is passed straight to the configuration; there is no
		/// try/catch here, unlike the ushort fields.
		/// </summary>
		private void OnInBufAddrLostFocus(object sender, RoutedEventArgs e)
		{
			int lastValue = _config.InBufAddr;
			int tmp;
			bool parsed = Int32.TryParse(inBufAddr.Text, out tmp);

			if (parsed)
			{
				_config.InBufAddr = tmp;
			}
			else
			{
				MessageBox.Show("Valor inválido.",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
				inBufAddr.Text = lastValue.ToString();
			}
		}
	
		private void OnOutBufAddrLostFocus(object sender, RoutedEventArgs e)
		{
			int lastValue = _config.OutBufAddr;
			int tmp;
			bool parsed = Int32.TryParse(outBufAddr.Text, out tmp);

			if (parsed)
			{
				_config.OutBufAddr = tmp;
			}
			else
			{
				MessageBox.Show("Valor inválido.",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
				outBufAddr.Text = lastValue.ToString();
			}
		}
	
		/// <summary>
		/// The range check is done here because _currentRule is window state rather than a
		/// configuration value; a valid number switches the rule view.
		/// </summary>
		private void OnRuleNumberLostFocus(object sender, RoutedEventArgs e)
		{
			int tmp;
			bool parsed = Int32.TryParse(ruleNumber.Text, out tmp);
			
			if (parsed && tmp >= 1 && tmp <= 32)
			{
				_currentRule = tmp;
				UpdateUI();
			}
			else
			{
				MessageBox.Show("Valor não está na faixa [1 .. 32].",
								PRODUCT_NAME,
						    	MessageBoxButton.OK, MessageBoxImage.Error);
				
				ruleNumber.Text = _currentRule.ToString();
			}
		}
			
		/// <summary>
		/// Same save prompt as NewFile. Cancelling the prompt, or the save dialog for an untitled
		/// file, keeps the window open.
		/// </summary>
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = false;

			if (_config.ConfigChanged)
			{
				MessageBoxResult res = MessageBox.Show(
					"Gravar mudanças em "
					+ Path.GetFileNameWithoutExtension(_fileName) + "?",
					PRODUCT_NAME,
					MessageBoxButton.YesNoCancel,
					MessageBoxImage.Question);

				if (res == MessageBoxResult.Yes)
				{
					if (_fileName == UNTITLED)
						_fileName = AskFileName();

					if (_fileName != null)
						_config.Save(_fileName);
					else
					{
						_fileName = UNTITLED;
						e.Cancel = true;
					}
				}
				else if (res == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Handler for Changed on the current configuration: rebuilds the address table, re-runs
		/// the buffer check, and prefixes the title with "*" until the next save or load.
		/// </summary>
		private void OnConfigurationChanged(object sender, EventArgs e)
		{
			_addressTable = new AddressTable(_config);
			AnalyseBuffers();
			Title = "* " + Path.GetFileNameWithoutExtension(_fileName) + " - " + PRODUCT_NAME;
		}
	}
}
