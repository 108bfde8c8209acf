<?xml version="1.0"?>
<package>
  <metadata>
    <id>folio-menu</id>
    <version>1.0.0</version>
    <authors>Folio</authors>
    <description>Folio Cafe menus</description>
    <summary>Menus</summary>
    <tags>menu</tags>
    <releaseNotes>First menus</releaseNotes>
  </metadata>
  <files />
  <content />
</package>
