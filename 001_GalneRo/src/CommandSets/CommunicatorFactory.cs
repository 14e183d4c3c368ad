/*
 * Chooses the command set for a monitor, either from a type name or by reading its firmware
 * version string as an integer major and minor. The string form stops at the first '.', reads the
 * major before it and the minor after it. If the minor is not a plain integer, it falls back to
 * the digits before a second '.' or a 'b', or else to the text with every character but digits and
 * dots removed. A version with no '.' is read whole as the major, with minor 0. New-generation
 * monitors need 1.81 or later and old-generation ones 2.83 or later; anything else, or an
 * unreadable version, throws NotSupportedException.
 */
using System;
using System.Text.RegularExpressions;

namespace GalneRo.CommandSets
{
    public static class CommunicatorFactory
    {
        public static IMonitorCommunicator CreateCommunicator(string classType)
        {
            // Type.GetType with true throws when the name cannot be resolved, Activator needs a
            // public parameterless constructor, and the cast throws if the type does not implement
            // IMonitorCommunicator.
            return (IMonitorCommunicator)Activator.CreateInstance(Type.GetType(classType, true));
        }
        public static IMonitorCommunicator CreateCommunicator(bool newGen, string firmware, string model)
        {
            // firmware: 2.61.5b_LOCK   or 2.62a or 2.63 or 2.64
            int index = 0;
            // -1 marks a part that has not been read yet; the check after the loop relies on this.
            int major = -1, minor= -1;
            for (; index< firmware.Length; index++)
            {
                if(firmware[index] == '.')
                {
                    // major
                    if(int.TryParse(firmware.Substring(0, index), out major))
                    {
                        // Steps past the dot, so for "2.62a" the minor text is "62a".
                        index++;
                        var minorsub = firmware.Substring(index, firmware.Length - index);

                        if(int.TryParse(minorsub, out minor))
                        {
                            // 2.62 or 2.63
                            break;
                        }
                        else
                        {
                            // 2.61b_LOCK or 2.62a
                            // A failed parse leaves 0 in minor, so it is unset again for the
                            // fallback below, which reads "85" out of "85a".
                            minor = -1;
                            // A second dot, as in "2.61.5b_LOCK": minorsub is "61.5b_LOCK" and
                            // only "61" before the dot is used.
                            int length = minorsub.IndexOf('.');
                            if(length > 0)
                            {
                                // _LOCK
                                minorsub = minorsub.Substring(0, length);
                                if (!int.TryParse(minorsub, out minor)) minor = -1;
                            }
                            else
                            {
                                // parse letter
                                length = minorsub.IndexOf('b');
                                // A 'b' at position 0 is skipped, because the length must be above
                                // 0, and so is no 'b' at all; "61b_LOCK" gives 61.
                                if (length > 0)
                                {
                                    minorsub = minorsub.Substring(0, length);
                                    if (!int.TryParse(minorsub, out minor)) minor = -1;
                                }
                            }

                            // remove letters and decimals first
                            if (minor != -1 || int.TryParse(Regex.Replace(minorsub, "[^0-9.]", ""), out minor))
                            {
                                // Reached when an earlier step set the minor, or when stripping
                                // gives an integer; "62a" has no dot and no 'b' and becomes "62",
                                // so the minor is 62.
                                break;
                            }
                            else
                            {
                                throw new NotSupportedException(string.Format("The firmware version {0} is not supported becayse the minor version is -1 or the minor version is unparsable,  {1}. New gen: {2}", firmware, minorsub, newGen));
                            }

                        }
                    }
                    else
                    {
                        throw new NotSupportedException(string.Format("The firmware version {0} is not supported. Unable to parse the major version {1}. New gen: {2}", firmware, major, newGen));
                    }
                }
            }

            // Both are still -1 when the loop met no '.'; for "3" the major becomes 3 and the
            // minor 0, and an empty string throws.
            if(major == -1 && minor == -1)
            {
                // REACT3-111
                if(int.TryParse(firmware, out major))
                {
                    minor = 0;
                }
                else
                {
                    throw new NotSupportedException(string.Format("The firmware version {0} is not supported. Special case where major and minor version are -1. New gen: {1}", firmware, newGen));
                }
            }


            if(newGen)
            {
                // The minor is compared as an integer, so "1.85a" gives 1.85 and is accepted,
                // while "1.9" gives minor 9 and throws.
                if(((major > 1) ||
                ((major == 1) && (minor >= 81))))
                {
                    return new NewGenMonitorCommunicator_1_81();
                }
                else
                {
                    throw new NotSupportedException(string.Format("The firmware version {0} is not supported. This is a new generation monitor. The major version should be higher than 1 or minor version greater than or equal to 81 if major is 1. New gen: {1}", firmware, newGen));
                }
            }
            else
            {
                // "2.61.5b_LOCK" reads as 2.61 and throws; "3" reads as 3.0 and is accepted
                // because the major is above 2.
                if(((major > 2) ||
                ((major == 2) && (minor >= 83))))
                {
                    return new OldGenMonitorCommunicator_2_83();
                }
                else
                {
                    throw new NotSupportedException(string.Format("The firmware version {0} is not supported. This is an old generation monitor. The major version should be higher than 2 or minor version greater than or equal to 83 if major is 2. New gen: {1}", firmware, newGen));
                }
            }
        }
    }
}
