using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Base;

namespace ZalteTec
{
	/// <summary>
	/// Runs the collector as a chain of timers. Each timer is started from the finally block of the
	/// one before: config file, then heartbeat, then device scan, then data query, then upload and
	/// walks. Every callback uses Monitor.TryEnter, so a tick that arrives while the previous one
	/// still runs is skipped, not queued.
	/// </summary>
	public static class ServiceFlowControl
	{
		/// <summary>
		/// Overwrites the initial service name and paths with the branding values. A failure is
		/// only logged, and those fields keep their initial values.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				LicenceManager.initialize();

				urls = ServerSelector.CreateCustomStringsProvider();

				argosManagerServiceName = urls.managerServiceName;
				argosManagerPath = Path.Combine(LocalDefinitions.EXE_PATH, urls.managerSubdir);
				argosConfigFileName = Path.Combine(LocalDefinitions.EXE_PATH, urls.configSubdir, "settings.txt");

				SMTP.Reset();
				// Reset comes first so the default sender replaces any earlier custom SMTP
				// settings. Each config load resets again and applies its own.
				SMTP.mailSender = "ArgosPrinterManagement@collector.example";
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}

		public static void StartMonitoring()
		{
			try
			{
				// Runs on its own thread, so StartMonitoring returns without waiting for the
				// startup steps.
				Thread thrStartup = new Thread(startupSequence);
				thrStartup.Start();
			}
			catch (Exception ex)
			{
				TextLog.AddMessage(ex, false);
			}
		}

		private static void startupSequence()
		{
			try
			{
				// Version.Parse throws on a bad string. The catch then ends the process with exit
				// code 2.
				collectorVersion = Version.Parse(LocalDefinitions.VERSION_STRING);
				if (collectorVersion == null)
				{
					throw new Exception("Collector-Version nicht definiert!");
				}
				File.WriteAllText(Path.Combine(LocalDefinitions.EXE_PATH, "version.txt"), collectorVersion.ToString());

				//Alten ArgosUpdater-Dienst deinstallieren, in der neuen Argos-Version gibt es den nicht mehr:
				if (ServiceHelper.doesServiceExist("ArgosUpdater"))
				{
					if (ServiceHelper.uninstallService("ArgosUpdater"))
					{
						string argosUpdaterDir = Path.Combine(LocalDefinitions.EXE_PATH, "ArgosUpdater");
						if (Directory.Exists(argosUpdaterDir)) Directory.Delete(argosUpdaterDir, true);
						TextLog.AddMessage(100, "Alter ArgosUpdater-Dienst wurde erfolgreich deinstalliert.", false);
					}
					else
					{
						TextLog.AddMessage(500, "Alter ArgosUpdater-Dienst konnte nicht automatisch deinstalliert werden.", false);
					}
				}

				//Altes AAPM entfernen...
				if (ServerSelector.GetBrandingAsByte() == (byte)ServerSelector.ArgosServerSwitch.ZENSAVEL)
				{
					try
					{
						//Alte Dienste entfernen, falls vorhanden:
						if (ServiceHelper.doesServiceExist("ZalteTec"))
						{
							ServiceHelper.uninstallService("ZalteTec");
							if (ServiceHelper.doesServiceExist("ArgosManager"))
							{
								ServiceHelper.uninstallService("ArgosManager");
							}
							TextLog.AddMessage(100, "Altes Argos Printer Management wurde vollständig entfernt.", false);
						}

						//Verzeichnis entfernen:
						string oldArgosPath = @"C:\Program Files (x86)\Argos Printer Management";
						if (Directory.Exists(oldArgosPath))
						{
							//lokale Config-Datei wenn vorhanden in das TorleNo-Verzeichnis umkopieren:
							var configResult = MelveNiaSettings.readSettings(argosConfigFileName);
							if (configResult.exception != null)
							{
								string configFileNameToMove = Path.Combine(oldArgosPath, "ArgosConfig", "settings.txt");
								string configFileNameNew = Path.Combine(@"C:\Program Files (x86)\TorleNo", "TorleNoConfig", "settings.txt");
								if (File.Exists(configFileNameToMove))
								{
									File.Copy(configFileNameToMove, configFileNameNew, true);
								}
							}
							Directory.Delete(oldArgosPath, true);
							TextLog.AddMessage(100, "Verzeichnis von altem Argos Printer Management wurde gelöscht.", false);
						}
					} catch (Exception exc)
					{
						TextLog.AddMessage(exc, "Löschen von altem Argos Printer Management", false);
					}
				}

				// The managers must exist before the config timer starts, because its callback
				// uses them. The upload manager gets its settings only after the first successful
				// load.
				ipRangeManager = new IpRangeManager();
				mibManager = new MibDeviceManager(collectorVersion, mibFolder, mibListingFileName);
				deviceManager = new DeviceManager();
				uploadManager = new UploadManager(collectorVersion, LocalDefinitions.EXE_PATH); //configSettings noch gar nicht da!
				statusManager = new StatusManager(statusFileName);

				//Auf die Config-Datei warten...
				waitForConfigFileTimer.Change(100, fiveSecondsIntervalInSeconds * 1000);
				statusManager.AddMessage("warte auf Konfigurationsdatei...", true);

			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
				System.Environment.Exit(2);
			}
		}


		/// <summary>
		/// A Timer built with only a callback has an infinite due time and period. Nothing fires
		/// until Change is called.
		/// </summary>
		private static readonly Timer waitForConfigFileTimer = new Timer(new TimerCallback(waitForConfigFileTimer_TimerElapsed));
		private static object waitForConfigFileLock = new System.Object();
		private static void waitForConfigFileTimer_TimerElapsed(object state)
		{
			FileInfo fi = null;
			try
			{
				fi = new FileInfo(argosConfigFileName);
				// This returns before the lock is taken. The finally block that switches to once a
				// minute therefore never runs, and the 5-second polling continues until the file
				// exists.
				if (!fi.Exists)
				{
					return;
				}
			} catch (Exception excPre)
			{
				TextLog.AddMessage(excPre, "Pre-Check", false);
			}

			if (Monitor.TryEnter(waitForConfigFileLock))
			{

				try
				{
					// configFileTimeStamp starts at DateTime.MinValue, so the first file found
					// always loads. After that, only a newer write time reloads it. A failed read
					// keeps the old stamp, so the read is retried every minute.
					if ((fi != null) && (fi.LastWriteTimeUtc > configFileTimeStamp))
					{
						var configResult = MelveNiaSettings.readSettings(argosConfigFileName);
						if (configResult.exception == null)
						{
							configSettings = configResult;
							mibManager.Initialize(configSettings);

							uploadManager.SetConfigFile(configSettings);

							ipRangeManager.LoadRanges(configSettings.ipRanges);
							ipRangeManager.SetDefaultCommunityString(configSettings.snmpGetCommunityString);

							SMTP.Reset();
							if (configSettings.smtpServer != null)
							{
								SMTP.setCustom(configSettings.smtpMailSender, configSettings.smtpServer, configSettings.smtpUser,
								configSettings.smtpPassword, configSettings.smtpPort, configSettings.smtpSSL, configSettings.smtpCheckCertificate);
							}

							// First check 10 s after the load, then hourly.
							if(configSettings.allowExeUpdates == true)
								checkForUpdatesTimer.Change(10 * 1000, oneHourIntervalInSeconds * 1000);
							else
								TextLog.AddMessage(100, "Konfiguration erlaubt keine Programm-Updates (für ArgosManager)", false);

							// First check after 15 s, then every RemoteCommandsIntervalInMinutes
							// minutes.
							checkForCommandsTimer.Change(15 * 1000, oneMinuteIntervalInSeconds * Definitions.RemoteCommandsIntervalInMinutes * 1000);

							AutoUpdate.DownloadParameters ftpParameters = AutoUpdate.DownloadParameters.getFtpForCollector(urls);
							AutoUpdate.DownloadParameters httpsParameters = AutoUpdate.DownloadParameters.getHttpsForCollector(urls);
							updater = new AutoUpdate.ServiceUpdater(LocalDefinitions.EXE_PATH, argosManagerServiceName, argosManagerPath,
								configSettings.kundenName, configSettings.downloadMethod, ftpParameters, httpsParameters,
								configSettings.proxyAddress, configSettings.proxyUser, configSettings.proxyPassword, emailReceiverForUpdates);

							// The stamp is set only after every step above has passed. If anything
							// throws first, the whole load is retried on the next tick.
							configFileTimeStamp = fi.LastWriteTimeUtc;
							TextLog.AddMessage(100, "Konfiguration erfolgreich eingelesen", false);
							statusManager.AddMessage("Konfiguration erfolgreich eingelesen", true);
							
							//Nun Heartbeat starten, jeden Tag einmal.
							//Im Anschluss werden dann die anderen Timer gestartet.
							sendHeartbeatTimer.Change(1 * 1000, oncePerDayIntervalInSeconds * 1000);
						} else
						{
							TextLog.AddMessage(configResult.exception, "startupSequence - Settings.Read", false);
							statusManager.AddMessage("Fehler beim Lesen der Konfiguration (s. Log)", true);
						}
					}
				}
				catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
				}
				finally
				{
					Monitor.Exit(waitForConfigFileLock);
					// This is in finally, so after the first tick that gets the lock the file is
					// checked once a minute, whether or not the load worked.
					waitForConfigFileTimer.Change(oneMinuteIntervalInSeconds * 1000, oneMinuteIntervalInSeconds * 1000);
				}
			} //if TryWaitForConfigFileLock

		} //waitForConfigFileTimer_TimerElapsed

		private static readonly Timer sendHeartbeatTimer = new Timer(new TimerCallback(sendHeartbeat_TimerElapsed));
		private static object sendHeartbeatLock = new System.Object();
		private static void sendHeartbeat_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(sendHeartbeatLock))
			{
				try
				{
					DateTime start = System.DateTime.Now;
					statusManager.AddMessage("Lebenszeichen an Server senden...", true);

					// The marker is deleted before sending, so it exists only after a successful
					// send.
					string successfulFileName = Path.Combine(LocalDefinitions.EXE_PATH, "UploadSuccessful.txt");
					if (File.Exists(successfulFileName))
					{
						File.Delete(successfulFileName);
					}

					Nullable<bool> mibDownloadSuccessfull = mibManager.IsMibDownloadSuccessful();

					if (ZalteTec.Upload.HeartbeatUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, mibDownloadSuccessfull))
					{
						DateTime end = System.DateTime.Now;
						TimeSpan ts = end - start;
						TextLog.AddMessage(100, "Lebenszeichen senden erledigt in " + ts.TotalSeconds.ToString("N1") + " Sek.", false);
						statusManager.AddMessage("Lebenszeichen an Server gesendet.", true);
						File.WriteAllText(successfulFileName, System.DateTime.Now.ToString());
					}

				} catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
				}
				finally
				{
					Monitor.Exit(sendHeartbeatLock);
					// The scan starts once after the first heartbeat, even when the heartbeat
					// failed.
					StartOnce_ScanForNewDevices();
				}
				
			} else
			{
				TextLog.AddMessage(300, "TryEnter_sendHeartbeat fehlgeschlagen.", false);
			}
		}


		/// <summary>
		/// Custom command TestUpload: a heartbeat, which writes UploadSuccessful.txt when sent.
		/// </summary>
		public static void TestUpload()
		{
			sendHeartbeat_TimerElapsed(null);
		}

		/// <summary>
		/// Custom command TestDownload: the MIB download test, which writes DownloadSuccessful.txt.
		/// </summary>
		public static void TestDownload()
		{
			try
			{
				mibManager.IsMibDownloadSuccessful();
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}

		private static bool scanForNewDevicesTimerStarted = false;
		private static readonly Timer scanForNewDevicesTimer = new Timer(new TimerCallback(scanForNewDevices_TimerElapsed));
		private static object scanForNewDevicesLock = new System.Object();
		private static void StartOnce_ScanForNewDevices()
		{
			if (!scanForNewDevicesTimerStarted)
			{
				// A one-shot timer. Each later scan is scheduled at the end of the previous one.
				scanForNewDevicesTimer.Change(1 * 1000, Timeout.Infinite);
				scanForNewDevicesTimerStarted = true;
			}
		}
		private static void scanForNewDevices_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(scanForNewDevicesLock))
			{
				try
				{
					DateTime start = System.DateTime.Now;

					// MIB definitions are updated and reloaded before scanning, so the scan
					// matches against the current set.
					UpdateMibDefinitions();
					List<IpAddressWithGeraeteTyp> ipAddresses = ipRangeManager.GetAllIpAdresses();
					if (!ipAddresses.Any())
					{
						statusManager.AddMessage("Kein IP-Adressbereich angegeben, in dem Geräte gesucht werden sollen!", true);
						// The throw skips the scan, but the finally block still schedules the next
						// scan and starts the queries.
						throw new Exception("Kein IP-Adressbereich angegeben, in dem Geräte gesucht werden sollen!");
					}

					TextLog.AddMessage(100, "Beginne mit Gerätescan...", false);
					statusManager.AddMessage("Beginne mit Gerätescan...", true);

					List<Device> foundDevices = new List<Device>();
					statusManager.ClearDevices();

					MultiThreadIpScan ipScanWorker = new MultiThreadIpScan(collectorVersion, configSettings, mibManager, statusManager);

					foundDevices = ipScanWorker.ScanNetworkForSnmpDevices_Parallel(ipAddresses);

					
					//Geräte, die in der Datei sind, die aber nicht gefunden wurden, mit der Datei zusammenführen.
					//Geräte, die gefunden wurden, werden mit in die Datei geschrieben.
					//So bleiben alle Geräte erhalten, die irgendwann mal gefunden wurden und solange sie vorhanden sind.
					List<Device> deviceListToConsider = foundDevices;
					// Found devices replace file entries with the same IP, and the other file
					// entries are kept. For example, file {.10, .11} and scan {.11, .12} give {.11
					// from the scan, .12, .10}.
					if (File.Exists(deviceStateFileName))
					{
						//Aus einer Datei liste einlesen (die mit neugeeiven Scan-Daten ergänzen):
						List<Device> deviceListFromFile = ReadDeviceListFromFile(deviceStateFileName);
						if ((deviceListFromFile != null) && deviceListFromFile.Any())
						{
							foreach (var device in foundDevices)
							{
								Device entryInFile = deviceListFromFile.FirstOrDefault(d => d.ipAddress == device.ipAddress);
								if (entryInFile != null) deviceListFromFile.Remove(entryInFile);
							}
							deviceListToConsider = foundDevices.Concat(deviceListFromFile).ToList();
						}
					}

					// Entries without an IP address are dropped before the list is taken over.
					deviceManager.ReplaceList(deviceListToConsider.Where(d => ((d.ipAddress != null) && (d.ipAddress.Length > 0))));

					int numberOfFoundDevices = deviceManager.GetSortedDeviceList().Count();
					DateTime end = System.DateTime.Now;
					TimeSpan ts = end - start;
					TextLog.AddMessage(100, "Gerätescan erledigt in " + ts.TotalSeconds.ToString("N1") +
						" Sek., es wurden " + numberOfFoundDevices.ToString() + " erkannt.", false);
					statusManager.AddMessage("Gerätescan abgeschlossen, " + numberOfFoundDevices.ToString() + " erkannt.", true);

					//Im anschluss gleich die Logdatei hochladen:
					uploadManager.UploadLog();


				} catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
					statusManager.AddMessage("Fehler (s. Logdatei)", true);
				}
				finally
				{
					Monitor.Exit(scanForNewDevicesLock);
					StartAgainAsConfigured_ScanForNewDevices();
					StartOnce_QueryDevices();
				}
			} else
			{
				TextLog.AddMessage(300, "TryEnter_scanForNewDevices fehlgeschlagen.", false);
			}
		}

		/// <summary>
		/// Returns null on any failure, such as a missing file, a different key or damaged XML. The
		/// failure is logged, and the scan then uses only the devices it found.
		/// </summary>
		public static List<Device> ReadDeviceListFromFile(string fileName)
		{
			try
			{
				System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Device>));
				using (FileStream myFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
				{
					myFileStream.Position = 0;
					Rijndael rijAlg = Rijndael.Create();
					CryptoStream crStream = new CryptoStream(myFileStream, rijAlg.CreateDecryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8),
					CryptoStreamMode.Read);
					List<Device> deviceList = (List<Device>)mySerializer.Deserialize(crStream);

					//Clean up:
					myFileStream.Flush();
					crStream.Flush();
					rijAlg.Clear();
					crStream.Close();
					myFileStream.Close();

					return deviceList;
				}
			} catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
			return null;
		}

		public static bool SaveDeviceListToFile(string fileName)
		{
			try
			{
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Device>));
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				{
					Rijndael rijAlg = Rijndael.Create();
					CryptoStream crStream = new CryptoStream(fs, rijAlg.CreateEncryptor(LicenceManager.a1B2c3D4e5F6g7H7, LicenceManager.a1B2c3D4e5F6g7H8), CryptoStreamMode.Write);
					serializer.Serialize(crStream, deviceManager.GetSortedDeviceList());

					//Clean up:
					fs.Flush();
					crStream.Flush();
					rijAlg.Clear();
					// Closing the CryptoStream writes the final padded block. It must close before
					// the file, or the file ends short and cannot be read back.
					crStream.Close();
					fs.Close();
				}
				return true;
			} catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
				return false;
			}
		}

		/// <summary>
		/// Definitions are loaded even when the sync fails or is not allowed, so the local files
		/// are still used.
		/// </summary>
		private static void UpdateMibDefinitions()
		{
			statusManager.AddMessage("Beginne mit Mib-Update...", true);
			if (mibManager.SyncMibFilesWithServer())
			{
				statusManager.AddMessage("Mib-Update abgeschlossen.", true);
			}
			mibManager.LoadMibDevices();
			statusManager.AddMessage("Mibs eingelesen.", true);
		}

		private static void StartAgainAsConfigured_ScanForNewDevices()
		{
			try
			{
				DateTime now = System.DateTime.Now;
				// An hour or minute out of range makes the DateTime constructor throw. The catch
				// only logs it, so no further scan is scheduled.
				DateTime nextScan = new DateTime(now.Year, now.Month, now.Day, configSettings.scanStunde, configSettings.scanMinute, 0);

				TimeSpan ts = nextScan - now;
				// Example: at 14:30 with a scan time of 02:00, today's 02:00 has passed, so the
				// next scan is tomorrow, 11.5 h away. A scan that ends a few seconds after its own
				// start time also lands on the next day.
				if (ts.TotalMinutes < 0)
				{
					ts = nextScan.AddDays(1) - now;
				}

				TextLog.AddMessage(100, "Nächster Gerätescan in " + ts.TotalHours.ToString("N1") + " Std.", false);
				statusManager.AddMessage("Nächster Gerätescan in " + ts.TotalHours.ToString("N1") + " Std.", true);
				// The timer is one-shot. The cast drops fractions of a second. The largest delay
				// is 86,400 s × 1000 = 86,400,000 ms, which fits in an int.
				scanForNewDevicesTimer.Change((int)ts.TotalSeconds * 1000, Timeout.Infinite);
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}

		private static bool queryDeviceDataTimerStarted = false;
		private static readonly Timer queryDeviceDataTimer = new Timer(new TimerCallback(queryDeviceData_TimerElapsed));
		private static object queryDeviceDataLock = new System.Object();
		private static void StartOnce_QueryDevices()
		{
			try
			{
				if (!queryDeviceDataTimerStarted)
				{
					// The first query runs 1 s after the first scan, then every minute.
					queryDeviceDataTimer.Change(1 * 1000, oneMinuteIntervalInSeconds * 1000);
					queryDeviceDataTimerStarted = true;
				}
			} catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}
		private static void queryDeviceData_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(queryDeviceDataLock))
			{
				try
				{
					DateTime start = System.DateTime.Now;

					bool takenDevicesFound = false;
					// One timestamp for the whole run is passed to every interval check.
					DateTime datum = System.DateTime.Now;

					int countOfQueriedDevices = 0;

					foreach (Device device in deviceManager.GetSortedDeviceList())
					{
						if (device.mibDevice == null)
						{
							DeviceQueryUpload upload = GalsaRo.DeviceQuery.QueryUnknownDeviceAccordingToInterval(device, datum);
							if (upload != null)
							{
								uploadManager.AddToCumulativeUpload(upload);
							}
						}
						else
						{
							IEnumerable<MibValue> queryValues = GalsaRo.DeviceQuery.GetAbzufragendeGeraetewerte(device.mibDevice, datum);
							if (queryValues.Any())
							{
								if (!takenDevicesFound)
								{
									TextLog.AddMessage(100, "Beginne mit Datenabfrage...", false);
									statusManager.AddMessage("Beginne mit Datenabfrage...", true);
									takenDevicesFound = true;
								}

								if (!Network.isPingable(device.ipAddress, 5000))
								{
									TextLog.AddMessage(500, "Gerät mit IP-Adresse " + device.ipAddress + " kann nicht ausgelesen werden (nicht pingbar)", false);
								}
								else
								{
									// When a serial number is due, the device type is identified
									// again first. A different device now at the same IP is then
									// queried with its own definition. If no alias matches, the
									// old definition stays.
									if (queryValues.Any(mv => mv.type == (byte)Definitions.MibValueTyp.SerienNr))
									{
										GalsaRo.IDataAccess dataAccess = GalsaRo.DataAccessFactory.GetDataAccess(device.datenAbfrage);
										var aliasList = SNMP_sharp.GetAliasValues(device.ipAddress, dataAccess, device.snmpAuth);
										MibDevice updatedMibDevice = mibManager.getMibDeviceUeberAlias(aliasList);
										bool geraeteTypAendernsNotwendig = false;
										//Wenn kein Alias vorhanden ist, dann nichts machen, sonst bei geändertem Gerätetyp aktualisieren:
										if (updatedMibDevice != null)
										{
											if (device.mibDevice == null)
											{
												geraeteTypAendernsNotwendig = true;
											}
											else if ((updatedMibDevice.hersteller != device.mibDevice.hersteller) || (updatedMibDevice.name != device.mibDevice.name))
											{
												geraeteTypAendernsNotwendig = true;
											}
										}

										if(geraeteTypAendernsNotwendig == true)
										{
											string updatedAliasQueryText = SnmpBase.getCombinedAlias(aliasList);
											device.mibDevice = updatedMibDevice;
											device.aliasQueryText = updatedAliasQueryText;
											
											TextLog.AddMessage(100, "Gerät mit IP-Adresse " + device.ipAddress + " wurde erkannt als " + updatedMibDevice.getIdentifier() + ".", false);
										}
									}

									//Und das eigentliche Auslesen der Gerätedaten:
									DeviceQueryUpload upload = GalsaRo.DeviceQuery.QueryMibValues(device, queryValues, datum);
									if (upload != null)
									{
										countOfQueriedDevices++;

										//Wenn Liste mit DirectUpload gesetzt leer ist, muss nicht upgeloadet werden, also erst mal nach denen filtern, dann hochladen:
										List<ValueQueryUpload> valueQueryResultListeToDirectUpload = upload.valueQueryResultListe.Where(vqr => vqr.directUpload == true).ToList();
										List<ValueQueryUpload> valueQueryResultListeToCumululativeUpload = upload.valueQueryResultListe.Where(vqr => vqr.directUpload != true).ToList();

										if (valueQueryResultListeToDirectUpload.Any())
										{
											DeviceQueryUpload uploadNormal = new DeviceQueryUpload(upload, valueQueryResultListeToDirectUpload);
											uploadManager.UploadDeviceData(uploadNormal);
										}

										if (valueQueryResultListeToCumululativeUpload.Any())
										{
											DeviceQueryUpload uploadCumulative = new DeviceQueryUpload(upload, valueQueryResultListeToCumululativeUpload);
											uploadManager.AddToCumulativeUpload(uploadCumulative);
										}
									}
								} //isPingable
							} //queryValues.Any()
						} //Not Unknown Device
					} //for each device

					if (takenDevicesFound)
					{
						DateTime end = System.DateTime.Now;
						TimeSpan ts = end - start;
						TextLog.AddMessage(100, "Datenabfrage für " + countOfQueriedDevices.ToString() + " Geräte erledigt in " + ts.TotalSeconds.ToString("N1") + " Sek.", false);
						statusManager.AddMessage("Datenabfrage für " + countOfQueriedDevices.ToString() + " Geräte erledigt.", true);
					}

				} catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
					statusManager.AddMessage("Fehler (s. Logdatei)", true);
				}
				finally
				{
					Monitor.Exit(queryDeviceDataLock);
					// Upload and walk timers are started only after the first query run.
					StartOnce_UploadData();
					StartOnce_QueryDeviceWalks();
				}

			} else
			{
				TextLog.AddMessage(300, "TryEnter_queryDeviceData fehlgeschlagen.", false);
			}
		}


		
		private static bool queryDeviceWalksTimerStarted = false;
		private static readonly Timer queryDeviceWalksTimer = new Timer(new TimerCallback(queryDeviceWalks_TimerElapsed));
		private static object queryDeviceWalksLock = new System.Object();
		private static HashSet<string> walkForIpQueriedList = new HashSet<string>();
		private static void StartOnce_QueryDeviceWalks()
		{
			try
			{
				//Die Walks lassen sich per .exe.config (WalksAktivieren) abschalten. Fehlt die Datei oder
				//der Eintrag bzw. ist er ungültig, werden die Walks gemacht.
				bool aktivieren = true;
				try
				{
					// Boolean.Parse throws on null, that is, when the key is missing. It accepts
					// "true" or "false" in any letter case.
					aktivieren = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["WalksAktivieren"]);
				} catch(Exception)
                {
					//Eintrag fehlt oder ist ungültig: Walks bleiben aktiviert.
                }
				// When walks are disabled the flag stays false, and the setting is read again
				// after every query run.
				if (!queryDeviceWalksTimerStarted & aktivieren)
                {
                    queryDeviceWalksTimer.Change(1 * 1000, oneHourIntervalInSeconds * 1000);
                    queryDeviceWalksTimerStarted = true;
                }
            }
            catch (Exception exc)
            {
                TextLog.AddMessage(exc, false);
            }
        }
         

        private static void queryDeviceWalks_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(queryDeviceWalksLock))
			{
				try
				{
					DateTime start = System.DateTime.Now;

					bool takenDevicesFound = false;
					int countOfQueriedDevices = 0;

					foreach (Device device in deviceManager.GetSortedDeviceList())
					{
						//ggf. existierenden walk wiederverwenden! Sonst dauerts ewig...
						GalsaRo.IDataAccess dataAccess = GalsaRo.DataAccessFactory.GetDataAccess(device.datenAbfrage);
						string ipadresse = device.ipAddress;
						MibDevice mibDevice = device.mibDevice;
						string walkKey = ipadresse;
						if (mibDevice != null)
						{
							walkKey += mibDevice.hersteller + mibDevice.name;
						}
						
						if (!walkForIpQueriedList.Contains(walkKey))
						{
							string serialNrForWalk = null;
							if (mibDevice != null)
							{
								serialNrForWalk = GalsaRo.MibDeviceQuery.QuerySerialNr(ipadresse, mibDevice.getSerialNrMibValue(), dataAccess, device.snmpAuth);
								if (string.IsNullOrWhiteSpace(serialNrForWalk))
								{
									TextLog.AddMessage(400, "Beim Abfragen des Walks für Gerät mit IP-Adresse " + ipadresse +
										" keine Seriennr. erhalten, obwohl Gerätetyp " + mibDevice.name + " erkannt wurde.", false);
									// The key is not recorded here, so the device is tried again
									// on the next hourly run.
									continue;
								}
							}
							
							if (!takenDevicesFound)
							{
								TextLog.AddMessage(100, "Beginne mit Walks...", false);
								statusManager.AddMessage("Beginne mit Walks...", true);
								takenDevicesFound = true;
							}

							SnmpWalk walk = SNMP_sharp.GetWalk(ipadresse, serialNrForWalk, device.aliasQueryText,
								dataAccess, device.snmpAuth);
							if (walk != null)
							{
								// An empty walk is still counted and uploaded. Its key is not
								// recorded, so it is tried again next hour.
								if (walk.walkLines.Count() > 0)
								{
									walkForIpQueriedList.Add(walkKey);
								}

								countOfQueriedDevices++;
								uploadManager.AddToCumulativeUpload(walk);
							}
						}
					}

					if (takenDevicesFound)
					{
						DateTime end = System.DateTime.Now;
						TimeSpan ts = end - start;
						TextLog.AddMessage(100, "Walks für " + countOfQueriedDevices.ToString() + " Geräte erledigt in " + ts.TotalSeconds.ToString("N1") + " Sek.", false);
						statusManager.AddMessage("Walks für " + countOfQueriedDevices.ToString() + " Geräte erledigt.", true);
					}

				} catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
					statusManager.AddMessage("Fehler (s. Logdatei)", true);
				}
				finally
				{
					Monitor.Exit(queryDeviceWalksLock);
				}

			}
			else
			{
				TextLog.AddMessage(300, "TryEnter_queryDeviceWalks fehlgeschlagen.", false);
			}
		}

		private static bool uploadDataTimerStarted = false;
		private static readonly Timer uploadDataTimer = new Timer(new TimerCallback(uploadData_TimerElapsed));
		private static object uploadDataLock = new System.Object();
		private static void StartOnce_UploadData()
		{
			try
			{
				if (!uploadDataTimerStarted)
				{
					// The first upload comes 10 s after the first query run, then every hour.
					uploadDataTimer.Change(1 * 1000 * 10, oneHourIntervalInSeconds * 1000);
					uploadDataTimerStarted = true;
				}
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}
		private static void uploadData_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(uploadDataLock))
			{
				try
				{
					TextLog.AddMessage(100, "Beginne mit geplantem Upload...", false);
					statusManager.AddMessage("Beginne mit geplantem Upload...", true);

					DateTime start = System.DateTime.Now;
					uploadManager.UploadCollectedData();
					DateTime end = System.DateTime.Now;
					TimeSpan ts = end - start;
					TextLog.AddMessage(100, "geplanter Upload erledigt in " + ts.TotalSeconds.ToString("N1") + " Sek.", false);
					statusManager.AddMessage("geplanter Upload abgeschlossen.", true);
				}
				catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
					ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
					statusManager.AddMessage("Fehler (s. Logdatei)", true);
				}
				finally
				{
					Monitor.Exit(uploadDataLock);
				}

			}
			else
			{
				TextLog.AddMessage(300, "TryEnter_uploadData fehlgeschlagen.", false);
			}
		}

        private static readonly Timer checkForUpdatesTimer = new Timer(new TimerCallback(checkForUpdates_TimerElapsed));
		private static object checkForUpdatesLock = new System.Object();
		private static void checkForUpdates_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(checkForUpdatesLock))
			{
				try
				{
					updater.performUpdateIfNecessary();
				}
				catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
				}
				finally
				{
					Monitor.Exit(checkForUpdatesLock);
				}

			}
		}

		private static string argosManagerServiceName = "ArgosManager";
		private static string argosManagerPath = Path.Combine(LocalDefinitions.EXE_PATH, "ArgosManager");

		private static string emailReceiverForUpdates = "argos@collector.example";
		private static AutoUpdate.ServiceUpdater updater = null;



		private static string argosConfigFileName = Path.Combine(LocalDefinitions.EXE_PATH, "ArgosConfig", "settings.txt");
		private static readonly Timer checkForCommandsTimer = new Timer(new TimerCallback(checkForCommands_TimerElapsed));
		private static object checkForCommandsLock = new System.Object();
		private static void checkForCommands_TimerElapsed(object state)
		{
			if (Monitor.TryEnter(checkForCommandsLock))
			{
				try
				{
					string commandString = null;
					switch (configSettings.downloadMethod)
					{
						case (byte)Definitions.DownloadMethod.Ftp:
							commandString = Ftp.DownloadString(urls.ftpCommandsForCollector, urls.ftpUser, urls.ftpPassword);
							break;
						case (byte)Definitions.DownloadMethod.Https:
							commandString = Https.DownloadString(urls.httpsCommandsForCollector, urls.httpsUser, urls.httpsPassword,
								configSettings.proxyAddress, configSettings.proxyUser, configSettings.proxyPassword);
							break;
					}

					//Befehlsstring aufbrechen in ausführbare Kommandos: 1. Zeile ist die Version...
					foreach (string unclearCommand in commandString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1))
					{
						string[] parts = unclearCommand.Split(new char[] { '\t' });
						if (parts.Length >= 4)
						{
							string command = parts[0];
							string parameter = parts[1];
							string customer = parts[2];
							string guid = parts[3];

							// Only lines for this kundenName are executed.
							if (customer == configSettings.kundenName)
							{
								ExecuteCommand(command, parameter, guid);
							}
						}
					}
				}
				catch (Exception exc)
				{
					TextLog.AddMessage(exc, false);
				}
				finally
				{
					Monitor.Exit(checkForCommandsLock);
				}
			}
				
		}

		private static void ExecuteCommand(string command, string param, string guid)
		{
			try
			{
				//VORHER Bestätigung schicken!
				ZalteTec.Upload.CommandConfirmationUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, command, guid);

				// Names are compared case-sensitively with the enum member names. An unknown name
				// does nothing.
				if (command == Enum.GetName(typeof(Definitions.RemoteCommands), Definitions.RemoteCommands.RESTART_COLLECTOR))
				{
					TextLog.AddMessage(50, "Neustart über Website angefordert...", false);
					if (ServiceHelper.isRunning(argosManagerServiceName))
					{
						ServiceHelper.stop(argosManagerServiceName);
					}
					else
					{
						TextLog.AddMessage(500, "Neustart nicht ausgeführt, da ArgosManager nicht läuft!", false);
					}
				}

				if (command == Enum.GetName(typeof(Definitions.RemoteCommands), Definitions.RemoteCommands.SET_IPRANGE))
				{
					//Parameter ist eine Strichpunkt-getrennte Liste von IP-Bereichen, analog zum Config-File.
					//Die Konfiguration wird direkt aus dem Collector geändert.
					TextLog.AddMessage(50, "IP-Bereichsänderung auf " + param + " angefordert...", false);
					// The ranges are cleared before parsing. If an IpRange throws part way, the
					// list in memory stays partial and the file is not written.
					configSettings.ipRanges.Clear();
					foreach (var ipRangeParam in param.Split(new char[] { ';' }))
					{
						configSettings.ipRanges.Add(new IpRange(ipRangeParam));
					}
					// Writing the file changes its write time, so the config timer reloads it
					// within a minute and applies the new ranges.
					MelveNiaSettings.writeSettings(argosConfigFileName, configSettings);
					TextLog.AddMessage(50, "Konfigurationsdatei für IP-Bereichsänderung abgeändert.", false);
				}

				if (command == Enum.GetName(typeof(Definitions.RemoteCommands), Definitions.RemoteCommands.GET_WALK))
				{
					TextLog.AddMessage(50, "Walk für Gerät " + param + " angefordert...", false);
					//Thread starten, der wiederholt versucht, für das Gerät den Walk abzufragen, bis es schafft (bis 24 Stunden):
					Thread thrUploadWalk = new Thread(UploadWalk_DoWork);
					thrUploadWalk.Start(param.Trim());
				}
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
			}
		}

		private static void UploadWalk_DoWork(Object state)
		{
			string ipAddress = state as string;
			// At most 24 tries an hour apart: the first right away, the last about 23 h later.
			for (int i = 0; i < 24; i++)
			{
				if (UploadWalkForDevice(ipAddress))
				{
					break;
				}
				Thread.Sleep(oneHourIntervalInSeconds * 1000);
			}
		}

		private static bool UploadWalkForDevice(string ipAddress)
		{
			bool result = false;
			try
			{
				DateTime start = System.DateTime.Now;

				foreach (Device device in deviceManager.GetSortedDeviceList())
				{
					MibDevice mibDevice = device.mibDevice;
					GalsaRo.IDataAccess dataAccess = GalsaRo.DataAccessFactory.GetDataAccess(device.datenAbfrage);

					// The first device with this trimmed IP that returns a non-empty walk is used.
					if (device.ipAddress.Trim() == ipAddress.Trim())
					{
						string serialNrForWalk = null;
						if (mibDevice != null)
						{
							serialNrForWalk = GalsaRo.MibDeviceQuery.QuerySerialNr(ipAddress, mibDevice.getSerialNrMibValue(), dataAccess, device.snmpAuth);
						}
						SnmpWalk walk = SNMP_sharp.GetWalk(ipAddress, serialNrForWalk, device.aliasQueryText,
							dataAccess, device.snmpAuth);
						if ((walk!=null) && (walk.walkLines.Count() > 0))
						{
							// Sent at once rather than added to the cumulative upload.
							uploadManager.UploadSnmpWalk(walk);
							result = true;
							break;
						}
					}
				}

				DateTime end = System.DateTime.Now;
				TimeSpan ts = end - start;
				TextLog.AddMessage(100, "Walk für Gerät " + ipAddress + " erledigt in " + ts.TotalSeconds.ToString("N1") + " Sek.", false);
			}
			catch (Exception exc)
			{
				TextLog.AddMessage(exc, false);
				ZalteTec.Upload.ExceptionUploader.Upload(collectorVersion, LocalDefinitions.EXE_PATH, configSettings, exc);
				statusManager.AddMessage("Fehler (s. Logdatei)", true);
			}

			return result;
		}

		
		/// <summary>
		/// Only saves the device list, which the next scan merges with what it finds.
		/// </summary>
		public static void StopMonitoring()
		{
			if (!SaveDeviceListToFile(deviceStateFileName))
			{
				TextLog.AddMessage(500, "Speichern der Geräteliste fehlgeschlagen!", false);
			}
		}

		private static string statusFileName = Path.Combine(LocalDefinitions.EXE_PATH, "status.data");
		private static string mibFolder = Path.Combine(LocalDefinitions.EXE_PATH, "Mibs");
		private static string mibListingFileName = Path.Combine(LocalDefinitions.EXE_PATH, "mibListing.txt");
		private static string deviceStateFileName = Path.Combine(LocalDefinitions.EXE_PATH, "founddevices.data");

		private static BrandingBase urls = null;

		private static DateTime configFileTimeStamp = new DateTime();

		private static IpRangeManager ipRangeManager = null;
		private static MibDeviceManager mibManager = null;
		private static DeviceManager deviceManager = null;
		private static UploadManager uploadManager = null;
		private static StatusManager statusManager = null;

		private static Version collectorVersion = null;

		private static MelveNiaSettings.Content configSettings = null;

		/// <summary>
		/// These are seconds; they are multiplied by 1000 to get timer milliseconds.
		/// </summary>
		private static int oncePerDayIntervalInSeconds = 24 * 60 * 60;
		private static int oneHourIntervalInSeconds = 60 * 60;
		private static int oneMinuteIntervalInSeconds = 60;
		private static int fiveSecondsIntervalInSeconds = 5;

	}
}
