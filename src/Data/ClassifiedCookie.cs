/*
 * Ties a cookie to a classification. Classification pairs a CookieType with a RatingLevel and
 * converts to and from text made of the type name followed by '+' signs. ClassifiedCookie is a
 * TLSCookie that computes its Classification once, in its constructor, through TLSCookie.classify.
 * The static factories turn a cookie string or a System.Net.Cookie into a ClassifiedCookie,
 * normalizing the domain along the way.
 */
using System;
using System.Net;
using Util;

namespace Data {

  /// <summary>
  /// Summary description for Classifications.
  /// </summary>
  public class Classification {

    CookieType type;
    RatingLevel rating;

    public Classification(CookieType type, RatingLevel rating) {
      this.type = type;
      this.rating = rating;
    }
    
    public CookieType getType() {
      return(type);
    }

    public RatingLevel getRating() {
      return(rating);
    }
    
    public override string ToString() {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(type.ToString());
      // Appends one '+' per unit of rating.GetHashCode(), which is the count parse reads back.
      sb.Append(new string('+', rating.GetHashCode()));
      return(sb.ToString());
    }    
    
    public static Classification parse(string s) {
      
      if(s == null)
        throw new System.ArgumentNullException("s");
      
      Classification c;
      RatingLevel rating;
      CookieType type;

      // Example: "ECOMMERCE+++" gives index 9, size 3, type name "ECOMMERCE" and rating 3, since
      // everything after the first '+' is counted. A string without '+' gives index -1, and
      // Substring then throws ArgumentOutOfRangeException.
      int index = s.IndexOf('+');
      int size  = s.Length - index;
      System.Type t = System.Type.GetType("Data.RatingLevel");      
      string type_name = s.Substring(0,index);
      
      // The count is capped at 4, so "AD+++++" still yields rating 4.
      rating = (RatingLevel)System.Enum.ToObject(t, Math.Min(size,4));
      type = CookieType.UNKNOWN;
      // Type names must match the enum's ToString text exactly, case included; any other name
      // throws ArgumentException.
      if(type_name.Equals(CookieType.AD.ToString()))
        type = CookieType.AD;
      else if(type_name.Equals(CookieType.ECOMMERCE.ToString()))
        type = CookieType.ECOMMERCE;
      else if(type_name.Equals(CookieType.SITETRACKING.ToString()))
        type = CookieType.SITETRACKING;
      else if(type_name.Equals(CookieType.UNKNOWN.ToString()))
        type = CookieType.UNKNOWN;
      else {
        throw new System.ArgumentException("invalid type of "+ type_name);
      }
      
      c = new Classification(type, rating);
      return(c);
    }
    
  } // end Classification


  public class ClassifiedCookie : TLSCookie {
    
    Classification classification;

    public ClassifiedCookie(string domain, string path, string name, string cookie_value, 
      DateTime creation_date, DateTime exp_date, bool secure) : 
      base(domain, path, name, cookie_value, creation_date, exp_date, secure) {
        
      // Computed once, after the base constructor; properties set later, such as SessionOnly in
      // fromDotNetCookie, do not change it.
      this.classification = TLSCookie.classify(this);
    }
    
    public Classification getClassification() {
      return(classification);
    }
    
    public static ClassifiedCookie parseCookie(string s, 
      string default_domain) {

      ClassifiedCookie c;

      // If CookieUtil.parseCookie returns null, fromDotNetCookie throws ArgumentNullException.
      Cookie nC = CookieUtil.parseCookie(s);
      c = ClassifiedCookie.fromDotNetCookie(nC, default_domain);
      return(c);
    }
    
    public static ClassifiedCookie fromDotNetCookie(Cookie c, 
      string default_domain) {
      
      if(c == null)
        throw new System.ArgumentNullException("c");
      
      ClassifiedCookie cc;
      string domain_name;

      // A cookie without a domain takes default_domain, and a leading dot is removed, so
      // ".example.com" is stored as "example.com".
      if(c.Domain == null || c.Domain.Length == 0)
        domain_name = default_domain;
      else {
        domain_name = c.Domain.StartsWith(".")? c.Domain.Substring(1) : c.Domain;
      }
      
      cc = new ClassifiedCookie(domain_name, c.Path, c.Name, c.Value, 
        c.TimeStamp, c.Expires, c.Secure);

      // Discard marks a cookie the client drops at the end of the session, so it maps to
      // SessionOnly.
      cc.SessionOnly = c.Discard;
      
      return(cc);
    }

  } // end ClassifiedCookie

} // end Data
