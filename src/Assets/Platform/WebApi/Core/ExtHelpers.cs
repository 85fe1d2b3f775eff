/*
 * Extension helpers for the web API. They read the HTTP status code of a finished WWW, get a
 * member name from a lambda, read a wallet balance, wrap text in Unity rich-text colour tags, and
 * turn an enum value into its Description text. The methods are independent except that
 * GetResponseCode relies on ParseResponseCode. The WWW helpers report problems by logging and
 * returning 0 rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

namespace Assets.Platform.WebApi.Core
{
    public static class ExtHelpers
    {
        #region WWW
        /// <summary>
        /// Takes the second space-separated token of a status line, so "HTTP/1.1 200 OK" gives 200.
        /// Fewer than three tokens, or a non-numeric second token, logs an error and returns 0.
        /// </summary>
        private static int ParseResponseCode(string statusLine)
        {
            int code = 0;

            string[] components = statusLine.Split(' ');

            if (components.Length < 3)
            {
                Debug.LogError("invalid response status: " + statusLine);
            }
            else
            {
                if (!int.TryParse(components[1], out code))
                {
                    Debug.LogError("invalid response code: " + components[1]);
                }
            }

            return code;
        }

        /// <summary>
        /// Parses the STATUS response header. It returns 0 with a logged error when the headers are
        /// null or STATUS is absent, so 0 means no usable code.
        /// </summary>
        public static int GetResponseCode(this WWW www)
        {
            int code = 0;

            if (www.responseHeaders == null)
            {
                Debug.LogError("no response headers.");
            }
            else
            {
                if (!www.responseHeaders.ContainsKey("STATUS"))
                {
                    Debug.LogError("response headers has no STATUS.");
                }
                else
                {
                    code = ParseResponseCode(www.responseHeaders["STATUS"]);
                }
            }

            return code;
        }
        #endregion

        #region Linq
        /// <summary>
        /// Returns the member name from the lambda body, so () =&gt; player.Name gives "Name". A
        /// body that is not a member access, such as a method call, throws ArgumentException.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> propertyLambda)
        {
            var me = propertyLambda.Body as MemberExpression;

            if (me == null)
            {
                throw new ArgumentException("You must pass a lambda of the form: " +
                                            "'() => Class.Property' or '() => object.Property'");
            }

            return me.Member.Name;
        }


        /// <summary>
        /// Extension form for a lambda with a parameter, so x =&gt; x.Id gives "Id".
        /// </summary>
        public static string GetPropertyName<TSource, TProperty>(this Expression<Func<TSource, TProperty>> propertyLambda)
        {
            var me = propertyLambda.Body as MemberExpression;

            return me.Member.Name;
        }
        #endregion

        #region User
        /// <summary>
        /// Returns 0 both for a null wallet and for a currency id not in it, so a missing entry
        /// reads the same as a zero balance.
        /// </summary>
        public static decimal GetWalletValue(this Dictionary<string, decimal> wallet, string currencyId)
        {
            decimal result;
            return wallet != null && wallet.TryGetValue(currencyId, out result) ? result : 0;
        }
        #endregion

        #region String
        /// <summary>
        /// Each of these wraps text in a Unity rich-text colour tag, so "Hi".ToColorAqua() gives
        /// "&lt;color=aqua&gt;Hi&lt;/color&gt;". The tag only shows as colour where rich text is
        /// enabled.
        /// </summary>
        public static string ToColorAqua(this string str) => "<color=aqua>" + str + "</color>";
        public static string ToColorCyan(this string str) => "<color=cyan>" + str + "</color>";
        public static string ToColorBlack(this string str)=>"<color=black>" + str + "</color>";
        public static string ToColorBlue(this string str) => "<color=blue>" + str + "</color>";
        public static string ToColorBrown(this string str)=>"<color=brown>" + str + "</color>";
        public static string ToColorGreen(this string str) => "<color=green>" + str + "</color>";
        public static string ToColorYellow(this string str)=>"<color=yellow>" + str + "</color>";
        public static string ToColorMagenta(this string str) => "<color=magenta>" + str + "</color>";
        public static string ToColorRed(this string str)=>"<color=red>" + str + "</color>";
        public static string ToColorNavy(this string str)=>"<color=navy>" + str + "</color>";
        public static string ToColorWhite(this string str) => "<color=white>" + str + "</color>";
        public static string ToColorTeal(this string  str) => "<color=teal>" + str + "</color>";

        #endregion
        #region Enum
        /// <summary>
        /// Returns the DescriptionAttribute text of the enum member, or the member name when it has
        /// none. Only an attribute of exactly type DescriptionAttribute matches. For a value with
        /// no named member, such as (SomeEnum)99, Enum.GetName gives null, no member matches and
        /// null is returned.
        /// </summary>
        public static string ToDescriptionString(this Enum This)
        {
            var type = This.GetType();
            var name = Enum.GetName(type, This);
            var memberInfo = type.GetMembers().Where(w => w.Name == name).FirstOrDefault();
            var attr = memberInfo?.GetCustomAttributes(true)?.Where(w => w.GetType() == typeof(DescriptionAttribute)).FirstOrDefault();
            var description = (attr as DescriptionAttribute);
            return description != null ? description.Description : name;
        }
        #endregion



    }
}
