/*
 * Declares attributes that attach a name to a delegate and type and size details to parameters and
 * return values. SizeAttribute holds either a string length or a numeric precision and scale.
 * VARCHAR2, ROWID and NUMBER derive from it and fill those values with fixed defaults or with the
 * caller's numbers. DATE and BOOLEAN carry no data.
 */
using System;

namespace Dalrazo.Data
{
   #region NombreAttribute

   /// <summary>
   /// Allowed once per delegate and not inherited; the name can be set only through the
   /// constructor.
   /// </summary>
   [AttributeUsage(AttributeTargets.Delegate, Inherited = false, AllowMultiple = false)]
   public sealed class NombreAttribute : System.Attribute
   {
      public string Nombre { get; private set; }

      public NombreAttribute(string p_nombre)
      {
         Nombre = p_nombre;
      }
   }

   #endregion

   #region Tipos de Oratis

   /// <summary> Tamaño de un parámetro o argumento. No es válido en el retorno de la función. </summary>
   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public class SizeAttribute : System.Attribute
   {
      public int StringLength { get; private set; }
      public byte NumericPrecision { get; private set; }
      public byte NumericScale { get; private set; }

      /// <summary>
      /// Each constructor fills one group and leaves the other at zero: SizeAttribute(10) gives
      /// precision 0 and scale 0, while SizeAttribute(5, 2) gives StringLength 0.
      /// </summary>
      public SizeAttribute(int stringLength)
      {
         StringLength = stringLength;
      }

      public SizeAttribute(byte numericPrecision, byte numericScale)
      {
         NumericPrecision = numericPrecision;
         NumericScale = numericScale;
      }
   }

   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public sealed class VARCHAR2Attribute : SizeAttribute
   {
      public VARCHAR2Attribute()
         : base(32768)
      {
      }

      public VARCHAR2Attribute(int p_longitud)
         : base(p_longitud)
      {
      }
   }

   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public sealed class ROWIDAttribute : SizeAttribute
   {
      public ROWIDAttribute()
         : base(18)
      {
      }
   }

   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public sealed class NUMBERAttribute : SizeAttribute
   {
      public NUMBERAttribute()
         : base(38, 0)
      {
      }

      /// <summary>
      /// Scale defaults to 0, so NUMBER(10) yields precision 10, scale 0 and StringLength 0.
      /// </summary>
      public NUMBERAttribute(byte p_precision)
         : base(p_precision, 0)
      {
      }

      public NUMBERAttribute(byte p_precision, byte p_escala)
         : base(p_precision, p_escala)
      {
      }
   }

   /// <summary>
   /// Derives from Attribute rather than SizeAttribute, so it exposes no length or precision.
   /// </summary>
   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public sealed class DATEAttribute : System.Attribute
   {
      public DATEAttribute()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
   public sealed class BOOLEANAttribute : System.Attribute
   {
      public BOOLEANAttribute()
      {
      }
   }

   #endregion
}
