/*
 * Reads one configured device value by dispatching on the value's query method. The methods are a
 * plain SNMP get or subtree walk, an HTML page scrape, a sum over table rows, an OID lookup by
 * text, and left-to-right formulas over OID values or numeric literals. SNMP traffic goes through
 * the static SNMP_sharp helpers together with the supplied IDataAccess, which decides the protocol
 * version. Consumable-type values are then turned into a percentage of a maximum by
 * computePercentValue. Any exception along the way replaces the result with the "Nicht auslesbar"
 * marker and keeps the exception.
 */
using Base;
using System;
using System.Collections.Generic;

namespace GalsaRo {
    public class MibValueQuery {
        /// <summary>
        /// No exception escapes from here: every failure lands in the catch at the end, including
        /// the bare exceptions thrown below to signal a missing match or bad operand. TYPE_FIND_OID
        /// rewrites mibValue.maxValue on the passed object, so that change outlives this call.
        /// </summary>
        public static SnmpQueryResult QueryValue( string ipAddress, MibValue mibValue, IDataAccess dataAccess, SnmpAuth snmpAuth ) {
            SnmpQueryResult result = new SnmpQueryResult();
            try {
                // The V1 and V3 get cases make the same call; which protocol is spoken depends
                // only on the dataAccess implementation passed in. A method not listed here leaves
                // result as the freshly constructed SnmpQueryResult.
                switch ( mibValue.method ) {
                    case MibValue.TYPE_SNMP_GET_V1:
                        result = SNMP_sharp.GetValue( ipAddress, mibValue.queryString, dataAccess, snmpAuth );
                        break;
                    case MibValue.TYPE_SNMP_GET_NEXT_V1:
                        result = SNMP_sharp.GetValuesFromSubtree( ipAddress, mibValue.queryString, dataAccess, snmpAuth );
                        break;
                    case MibValue.TYPE_SNMP_GET_V3:
                        result = SNMP_sharp.GetValue( ipAddress, mibValue.queryString, dataAccess, snmpAuth );
                        break;
                    case MibValue.TYPE_HTML: {
                            string quellTextUrl = "http://" + ipAddress + mibValue.htmlUrl;
                            string userName = null;
                            string password = null;
                            result = HTMLParser.getValue( quellTextUrl, userName, password, mibValue.queryString, mibValue.htmlSearchStrEnd );
                            break;
                        }
                    case MibValue.TYPE_HTML_WITH_FORM: {
                            string quellTextUrl = "http://" + ipAddress + mibValue.htmlUrl;
                            string userName = null;
                            string password = null;
                            result = HTMLParser.getValue( quellTextUrl, userName, password, mibValue.queryString, mibValue.htmlSearchStrEnd );
                            break;
                        }
                    case MibValue.TYPE_SUM_LIKE_OIDS: {
                            // searchStr1 filters table rows by value and searchStr2 is the column
                            // OID prefix whose entries are summed; a blank filter takes every row.
                            string rowValueFilter = mibValue.searchStr1;
                            string sumOid = mibValue.searchStr2;

                            List<int> oidEnds = new List<int>();
                            foreach ( SnmpQueryWithOid sItem in SNMP_sharp.GetValuesAndOidsFromSubtree( ipAddress, mibValue.queryString, dataAccess, snmpAuth ) ) {
                                if ( string.IsNullOrWhiteSpace( rowValueFilter ) ) {
                                    // Only the last OID component, the row index, is kept, so the
                                    // summed OIDs are built as sumOid plus that index.
                                    oidEnds.Add( SnmpBase.getLetzteZahlInOid( sItem.oid ) );
                                }
                                else if ( sItem.value == rowValueFilter ) {
                                    oidEnds.Add( SnmpBase.getLetzteZahlInOid( sItem.oid ) );
                                }
                            }

                            double value = 0;
                            foreach ( int endZahl in oidEnds ) {
                                // This is plain concatenation, so sumOid must end with a dot. For
                                // example, rows ending in 3 and 7 with values 10 and 2.5 query
                                // sumOid + "3" and sumOid + "7" and total 12.5.
                                string oidString = sumOid + endZahl;
                                SnmpQueryResult itemValue = SNMP_sharp.GetValue( ipAddress, oidString, dataAccess, snmpAuth );

                                // A failed row records its exception but does not stop the loop,
                                // so the sum still covers the rows that answered; non-numeric
                                // answers are skipped.
                                if ( itemValue.exception != null ) {
                                    result.exception = itemValue.exception;
                                }
                                else {
                                    double newValue = 0;
                                    if ( double.TryParse( itemValue.value, out newValue ) ) {
                                        value += newValue;
                                    }

                                }
                            }
                            // Formatted with the "N2" pattern (two decimals, group separators)
                            // using the culture held in Definitions.deDE.
                            result.value = value.ToString( "N2", Definitions.deDE );
                            break;
                        }
                    case MibValue.TYPE_CALCULATE_FORMULA_WITH_OID_AS_OPERATORS_VALUE_TO_VALUE: {
                            string formula = mibValue.queryString;

                            result.value = BerechneFormelMitOidsAlsOperatoren( ipAddress, formula, true, dataAccess, snmpAuth );
                            // The formula result is scaled against maxValue here, and not again
                            // after the switch.
                            result.value = computePercentValue( ipAddress, mibValue, result.value, dataAccess, snmpAuth );
                            return result;
                        }
                    case MibValue.TYPE_CALCULATE_FORMULA_WITH_OID_AS_OPERATORS_VALUE_TO_STRING: {
                            string formula = mibValue.queryString;

                            result.value = BerechneFormelMitOidsAlsOperatoren( ipAddress, formula, false, dataAccess, snmpAuth );
                            result.value = computePercentValue( ipAddress, mibValue, result.value, dataAccess, snmpAuth );
                            return result;
                        }
                    case MibValue.TYPE_COMBINE_HEX_VALUES_TO_TEXT: {
                            // Here maxValue holds the second OID rather than a maximum; each part
                            // is read and decoded from hex separately.
                            SnmpQueryResult value1 = SNMP_sharp.GetValueAsStringFromHex( ipAddress, mibValue.queryString, dataAccess, snmpAuth );
                            SnmpQueryResult value2 = SNMP_sharp.GetValueAsStringFromHex( ipAddress, mibValue.maxValue, dataAccess, snmpAuth );

                            List<string> items = new List<string>();
                            // A part is dropped if it failed, is blank or already reads as the
                            // "Nicht auslesbar" marker, so one unreadable part does not hide the
                            // other.
                            if ( value1.exception == null && !string.IsNullOrWhiteSpace( value1.value ) && value1.value != "Nicht auslesbar" ) {
                                items.Add( value1.value );
                            }
                            if ( value2.exception == null && !string.IsNullOrWhiteSpace( value2.value ) && value2.value != "Nicht auslesbar" ) {
                                items.Add( value2.value );
                            }

                            result.value = StringHelper.appendWithSeparator( string.Empty, items, "\n" );
                            break;
                        }
                    case MibValue.TYPE_FIND_OID: {
                            // searchStr1 is the subtree to walk and searchStr2 the text to look
                            // for in its values; the first match decides the row index.
                            string searchOidWithValue = mibValue.searchStr1;
                            string searchText = mibValue.searchStr2;

                            int foundEndZahl = -1;
                            foreach ( SnmpQueryWithOid sItem in SNMP_sharp.GetValuesAndOidsFromSubtree( ipAddress, searchOidWithValue, dataAccess, snmpAuth ) ) {
                                if ( sItem.value.Contains( searchText ) ) {
                                    foundEndZahl = SnmpBase.getLetzteZahlInOid( sItem.oid );
                                    break;
                                }
                            }

                            if ( foundEndZahl == -1 ) {
                                // When no row matched, this bare exception is caught below and the
                                // result becomes the marker.
                                throw new Exception();
                            }
                            else {
                                string newOid = mibValue.maxValue;
                                // maxValue's last component is replaced by the found index, or the
                                // index is appended if maxValue ends with a dot. For example,
                                // "a.b.5" with index 9 becomes "a.b.9"; with no dot at all,
                                // LastIndexOf gives -1 and only "9" remains.
                                if ( newOid.EndsWith( "." ) ) {
                                    newOid += foundEndZahl;
                                }
                                else {
                                    int lastPosPunkt = newOid.LastIndexOf( "." );
                                    newOid = newOid.Substring( 0, lastPosPunkt + 1 );
                                    newOid += foundEndZahl;
                                }

                                // The new OID is written back to the caller's object so that the
                                // percent scaling after the switch divides by the maximum at the
                                // same row.
                                mibValue.maxValue = newOid;

                                // queryString is joined directly to the index, so it must end with
                                // a dot.
                                result = SNMP_sharp.GetValue( ipAddress, mibValue.queryString + foundEndZahl, dataAccess, snmpAuth );
                            }
                            break;
                        }
                    case MibValue.TYPE_CALCULATE_FORMULA_WITH_OP_AS_STATIC_VALUES: {
                            string formula = mibValue.queryString;

                            List<string> operands = MathHelper.getOperands( formula );
                            List<string> operators = MathHelper.getOperators( formula );

                            var floats = new List<float>();
                            foreach ( string val in operands ) {
                                string newVal = val.Trim();
                                // An operand equal to the value's own name is rejected, and so is
                                // any operand that does not parse as a number under the current
                                // culture.
                                if ( newVal == mibValue.name ) {
                                    throw new Exception();
                                }

                                bool isFloat = true;
                                float parsedValue = 0;
                                try {
                                    parsedValue = float.Parse( newVal );
                                }
                                catch ( Exception ) {
                                    isFloat = false;
                                }
                                if ( isFloat ) {
                                    floats.Add( parsedValue );
                                }
                                else {
                                    throw new Exception();
                                }
                            }

                            // Evaluated strictly left to right with no precedence: operands 2, 3,
                            // 4 and operators + and * give (2 + 3) * 4 = 20. An empty operand list
                            // or too few operators throw here and end in the marker.
                            float erg = floats[0];
                            floats.RemoveAt( 0 );
                            while ( floats.Count > 0 ) {
                                string op = operators[0];
                                operators.RemoveAt( 0 );
                                switch ( op ) {
                                    case "+":
                                        erg += floats[0];
                                        break;
                                    case "-":
                                        erg -= floats[0];
                                        break;
                                    case "*":
                                        erg *= floats[0];
                                        break;
                                    // In this branch only ":" divides; "/" falls to the default
                                    // and fails.
                                    case ":":
                                        erg /= floats[0];
                                        break;
                                    default:
                                        throw new Exception();
                                }
                                floats.RemoveAt( 0 );
                            }

                            result.value = erg.ToString();
                            break;
                        }
                }

                // This checks mibValue.type, not mibValue.method which was used for the switch.
                // The scaling is applied here after every branch but the two formula methods,
                // which scale their own result.
                if ( mibValue.type == (byte)Definitions.MibValueTyp.TonerSW
                    || mibValue.type == (byte)Definitions.MibValueTyp.TonerFarbe
                    || mibValue.type == (byte)Definitions.MibValueTyp.Verbrauchsmaterial ) {
                    result.value = computePercentValue( ipAddress, mibValue, result.value, dataAccess, snmpAuth );
                }
            }
            catch ( Exception e ) {
                result.value = "Nicht auslesbar";
                result.exception = e;
            }

            return result;
        }

        /// <summary>
        /// Each operand is an OID whose value is fetched and parsed; returnFloatFromHex chooses
        /// between reading it as a hex-encoded float and as a plain value. Operands whose value
        /// does not parse are dropped, so the remaining numbers pair with the operators in order.
        /// The numbers are then combined left to right without precedence, as in the static formula
        /// case, and both ":" and "/" divide.
        /// </summary>
        private static string BerechneFormelMitOidsAlsOperatoren( string ipAddress, string formula, bool returnFloatFromHex, IDataAccess dataAccess, SnmpAuth snmpAuth ) {
            List<string> operands = MathHelper.getOperands( formula );
            List<string> operators = MathHelper.getOperators( formula );

            var floats = new List<float>();
            foreach ( string val in operands ) {
                string oid = val.Trim();

                SnmpQueryResult result = null;
                if ( returnFloatFromHex ) {
                    result = SNMP_sharp.GetValueAsFloatFromHex( ipAddress, oid, dataAccess, snmpAuth );
                }
                else {
                    result = SNMP_sharp.GetValue( ipAddress, oid, dataAccess, snmpAuth );
                }
                string newVal = result.value;

                bool isFloat = true;
                float parsedValue = 0;
                try {
                    // NumberStyles.Number allows a sign, a decimal point and group separators but
                    // no exponent, and it uses the current culture.
                    parsedValue = float.Parse( newVal, System.Globalization.NumberStyles.Number );
                }
                catch ( Exception ) {
                    isFloat = false;
                }
                if ( isFloat ) {
                    floats.Add( parsedValue );
                }
            }

            float erg = floats[0];
            floats.RemoveAt( 0 );
            while ( floats.Count > 0 ) {
                string op = operators[0];
                operators.RemoveAt( 0 );
                switch ( op ) {
                    case "+":
                        erg += floats[0];
                        break;
                    case "-":
                        erg -= floats[0];
                        break;
                    case "*":
                        erg *= floats[0];
                        break;
                    case ":":
                        erg /= floats[0];
                        break;
                    case "/":
                        erg /= floats[0];
                        break;
                    default:
                        // This exception propagates to QueryValue, whose catch turns it into the
                        // marker.
                        throw new Exception( "Operator nicht erkannt!" );
                }
                floats.RemoveAt( 0 );
            }

            return erg.ToString();
        }

        /// <summary>
        /// Scales inputValue to a percentage of mibValue.maxValue, which is either an OID to query
        /// (recognised by its SNMP_OID_START prefix, with or without a leading dot) or a literal
        /// number. For example, input 30 and maximum 120 give 30 / 120 * 100 = 25, shown with two
        /// decimals. An empty or non-positive maximum returns inputValue unchanged, and any parse
        /// or query failure returns the marker instead of throwing.
        /// </summary>
        private static string computePercentValue( string ipAddress, MibValue mibValue, string inputValue, IDataAccess dataAccess, SnmpAuth snmpAuth ) {
            string value = inputValue;

            try {
                float maxValuefloat = 0;
                if ( mibValue.maxValue != null && mibValue.maxValue.Length > 0 ) {
                    if ( mibValue.maxValue.StartsWith( SnmpBase.SNMP_OID_START ) || mibValue.maxValue.StartsWith( "." + SnmpBase.SNMP_OID_START ) ) {
                        maxValuefloat = float.Parse( SNMP_sharp.GetValue( ipAddress, mibValue.maxValue, dataAccess, snmpAuth ).value );
                    }
                    else {
                        maxValuefloat = float.Parse( mibValue.maxValue );
                    }

                    if ( maxValuefloat > 0 ) {
                        // The float quotient is widened to double only so that it can be formatted
                        // with "f2" in the current culture.
                        value = Convert.ToDouble( ( float.Parse( inputValue ) / maxValuefloat ) * 100 ).ToString( "f2" );
                    }
                }
            }
            catch ( Exception ) {
                value = "Nicht auslesbar";
            }

            return value;
        }
    }
}
