/*
 * Update-related data types. INFOAtualizacao describes one update as an id, a version, the file as
 * Base64 text and two flags. UpdateVersion, Version and AtualizacaoFromBucket nest into one tree:
 * windows and apple each hold a Version that wraps an UpdateVersion, and other_information holds
 * free text.
 */
using System;
using System.Collections.Generic;

namespace INFO
{
  public class INFOAtualizacao
  {
    public string Id 
    {
      get;
      set;
    }

    public string Versao 
    {
      get;
      set;
    }
    
    public string ArquivoAtualizacaoBase64 
    {
      get;
      set;
    }
    
    public bool IsAtualizacaoObrigatoria
    {
      get;
      set;
    }
    
    public bool IsUltimaVersao 
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Property names are lower case with underscores and carry no attributes, so a name-based
  /// serializer with default settings reads keys spelled exactly the same.
  /// </summary>
  public class UpdateVersion
  {
    public string name
    {
      get;
      set;
    }

    public string file
    {
      get;
      set;
    }

    public string hash_file
    {
      get;
      set;
    }
    
    public string number 
    {
      get;
      set;
    }
    
    public string type
    {
      get;
      set;
    }
    
    
    public string publication_date 
    {
      get;
      set;
    }
    
    public List<string> compatible_versions
    {
      get;
      set;
    }

    public List<string> compatible_systems 
    {
      get;
      set;
    }
    
    public string description 
    {
      get;
      set;
    }
  }
  
  /// <summary>
  /// Inside namespace INFO this type takes precedence over System.Version, which the using
  /// directive imports; write System.Version in full where that type is meant.
  /// </summary>
  public class Version 
  { 
    public UpdateVersion version 
    {
      get;
      set;
    }
  }
  
  public class AtualizacaoFromBucket
    {
      public Version windows 
      {
        get;
        set;
      }
      
      public Version apple 
      {
        get;
        set;
      }
      
      public String other_information 
      {
        get;
        set;
      }

    }
}
